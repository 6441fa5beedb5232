/**************************************************************************\

  Module:       UnknownPayload.cs

  Description:  UnknownPayload used when the payload is not defined.

\**************************************************************************/

using System;
using System.IO;
using Xceed.SSH.Utils;


namespace Xceed.SSH.Core
{
  /// <summary>
  /// A catch-all payload. It records whatever message number arrived and keeps the body as raw
  /// bytes. It cannot be sized or written.
  /// </summary>
  public class UnknownPayload : SSHPacketPayload
  {
    public const byte PacketID = 0;

    public UnknownPayload()
    {
      // IDInternal holds the received number, separate from ID, which is always 0.
      this.IDInternal = UnknownPayload.PacketID;
      // Each instance starts with an empty buffer, which reads then fill.
      this.DataInternal = new MemoryStream();
    }

    public override byte ID
    {
      get
      {
        return UnknownPayload.PacketID;
      }
    }

    /// <summary>
    /// The number actually received, since ID always reports 0.
    /// </summary>
    public byte ActualID
    {
      get
      {
        return this.IDInternal;
      }
    }

    public override void SetID( byte id )
    {
      // Replaces the base check, so any number is accepted and recorded instead of compared.
      this.IDInternal = id;
    }

    protected override int DoGetCurrentSize()
    {
      // GetCurrentSize in the base calls this hook, so asking an UnknownPayload for its size
      // always throws.
      throw new NotSupportedException();
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      // Hands the stream and the buffer to StreamCopy.Copy. count is not advanced here.
      StreamCopy.Copy( stream, this.DataInternal );
    }

    protected override int DoWrite( Stream stream )
    {
      // Writing is not supported, so this payload can only be received, never sent.
      throw new NotSupportedException();
    }

    protected byte IDInternal;
    protected MemoryStream DataInternal;
  }

}
