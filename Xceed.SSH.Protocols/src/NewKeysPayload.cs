/*
 * Represents the new keys message, which has no body: its size is 0, reading consumes nothing, and
 * writing emits nothing and returns 0.
 */
using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class NewKeysPayload : SSHPacketPayload
  {
    public const byte PacketID = 21;

    public NewKeysPayload()
      :
      base()
    {
    }

    public override byte ID
    {
      get
      {
        return NewKeysPayload.PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      return 0;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
    }

    protected override int DoWrite( Stream stream )
    {
      return 0;
    }
  }
}
