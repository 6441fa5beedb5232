/*
 * Carries an ignore message whose only field is an opaque byte string. The contents are read and
 * written but never interpreted.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class IgnorePayload : SSHPacketPayload
  {
    public const byte PacketID = 2;

    public byte[] Data;

    public IgnorePayload()
      : base()
    {
      // Data starts as null and is filled by DoRead through an out parameter.
      this.Data = null;
    }

    public override byte ID
    {
      get
      {
        return PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      return 0
        + SSHString.GetSize( this.Data );
    }

    protected override void DoRead( System.IO.Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.Data, ref count );
    }

    protected override int DoWrite( System.IO.Stream stream )
    {
      return 0
        + SSHString.Write( this.Data, stream );
    }
  }
}
