/*
 * Transport-layer exception for a signature that fails checking. It adds no state, only format and
 * inner-exception constructors passed straight to the base.
 */
namespace Xceed.SSH.Protocols
{
    public class SSHInvalidSignatureException : Xceed.SSH.Core.SSHTransportLayerException
    {
        public SSHInvalidSignatureException(string format, params object[] args)
          : base(format, args)
        {
        }

        public SSHInvalidSignatureException(System.Exception innerException, string format, params object[] args)
          : base(innerException, format, args)
        {
        }
    }
}
