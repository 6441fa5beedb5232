/*
 * Declares a pair of calls, BeginAuthenticatedTransform for associated data and
 * EndAuthenticatedTransform for the tag, each taking a byte array with offset and count, plus the
 * tag size.
 */
namespace Xceed.SSH.Protocols
{
  public interface IAuthenticatedEncryptionAssociatedDataAlgorithm
  {
    int AuthenticationTagSize { get; }
    void BeginAuthenticatedTransform( byte[] associatedData, int offset, int count);
    void EndAuthenticatedTransform( byte[] authenticationTag, int offset, int count );
  }
}
