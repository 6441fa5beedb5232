/**************************************************************************\

  Module:       SSHPacketPayload.cs

  Description:  Base class for packets.

\**************************************************************************/

using System.IO;

namespace Xceed.SSH.Core
{
  /// <summary>
  /// Wire form is one ID byte followed by a body. The subclass hooks DoGetCurrentSize, DoRead and
  /// DoWrite produce the body, and this class adds the ID byte around them.
  /// </summary>
  public abstract class SSHPacketPayload : SSHPayload
  {
    public abstract byte ID
    {
      get;
    }

    public virtual void SetID( byte id )
    {
      byte currentId = this.ID;

      // An ID of 0 accepts any incoming number. A nonzero ID must match exactly; for example, a
      // payload with ID 20 that is given 21 throws InvalidPacketIDException.
      if( ( currentId > 0 ) && ( id != currentId ) )
        throw new InvalidPacketIDException( id, currentId );
    }

    public virtual void SetPacketLength( int length )
    {
      //default does nothing because SSHPacketPayload doesn't have a packet length
    }

    public override int GetCurrentSize()
    {
      // The 1 is the ID byte that Write puts before the body.
      return ( 1 + this.DoGetCurrentSize() );
    }

    public int Read( Stream stream )
    {
      int count = 0;
      this.Read( stream, ref count );
      return count;
    }

    public void Read( Stream stream, byte id, ref int count )
    {
      // This overload is for callers that have already consumed the ID byte, for example to
      // dispatch on it. The ID is checked first, and count is not increased for the ID here.
      this.SetID( id );
      this.DoRead( stream, ref count );
    }

    public virtual void Read( Stream stream, ref int count )
    {
      // Reads the ID byte itself, adding 1 to count, then checks it and reads the body.
      uint id = SSHByte.Read( stream, ref count );
      this.Read( stream, (byte)id, ref count );
    }

    public virtual int Write( Stream stream, ref int count )
    {
      uint localCount = 0;

      localCount += (uint)SSHByte.Write( this.ID, stream );
      localCount += (uint)this.DoWrite( stream );

      // The updated running total is returned, not just this call's bytes. Example: with count 10
      // on entry, an ID byte and a 5-byte body, the method returns 16.
      count += (int)localCount;

      return count;
    }
  }
}
