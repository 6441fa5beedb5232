/**************************************************************************\

  Module:       SSHBool.cs

  Description:  Struct used for encoding/decoding SSH booleans.

\**************************************************************************/

using System.IO;

namespace Xceed.SSH.Core
{
  /// <summary>
  /// Encodes a boolean as one byte. Reads treat any nonzero byte as true, and writes always emit
  /// exactly 1 or 0.
  /// </summary>
  public struct SSHBool
  {
    public SSHBool( bool value )
    {
      this.Value = value;
    }

    /// <summary>
    /// Size is the wire width in bytes; SizeU is the same value as a uint, for callers that do
    /// unsigned size arithmetic.
    /// </summary>
    public const int Size = 1;
    internal const uint SizeU = 1;

    /// <summary>
    /// Only the constructor sets this field; the static Read and Write methods neither read nor
    /// change it.
    /// </summary>
    public bool Value;

    public static bool Read( byte[] buffer, int offset )
    {
      // Any nonzero byte decodes to true, so 0x01, 0x02 and 0xFF all read as true.
      return ( SSHByte.Read( buffer, offset ) != 0 );
    }

    public static bool Read( Stream stream )
    {
      return ( SSHByte.Read( stream ) != 0 );
    }

    public static bool Read( Stream stream, ref int count )
    {
      bool result = SSHBool.Read( stream );
      // The running count grows by the one byte consumed, so callers can total the bytes used by a
      // chain of reads.
      count++;
      return result;
    }

    public static int Write( bool value, byte[] buffer, int bufferOffset )
    {
      SSHByte.Write( (byte)( value ? 1 : 0 ), buffer, bufferOffset );
      // The byte count written is returned so callers can add up message sizes.
      return 1;
    }

    public static int Write( bool value, Stream stream )
    {
      SSHByte.Write( (byte)( value ? 1 : 0 ), stream );
      return 1;
    }

  }
}
