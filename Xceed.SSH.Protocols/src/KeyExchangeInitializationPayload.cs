/*
 * Builds, serializes and parses the key exchange initialization message: a 16-byte cookie, then
 * ten algorithm and language name lists, a follows flag and a reserved 32-bit value. The
 * constructors fill the lists from caller sequences or from library defaults, and draw the cookie
 * from an optional random generator. Before DoRead runs, SetPacketLength must supply the packet
 * length so the method can work out how many payload bytes to take. Both DoRead and DoWrite leave
 * the complete payload in RawData, with the message ID as its first byte, so the exact bytes sent
 * or received remain available after the call.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

using Xceed.SSH;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class KeyExchangeInitializationPayload : SSHPacketPayload
  {
    public  const byte PacketID = 20;
    /// <summary>
    /// CookieLength fixes the cookie at 16 bytes. The constructor allocates exactly this many and
    /// DoRead reads exactly this many.
    /// </summary>
    public  const int CookieLength = 16;

    public byte[] Cookie;
    public List<string> KeyExchangeAlgorithms;
    public List<string> ServerHostKeyAlgorithms;
    public List<string> EncryptionAlgorithmsClientToServer;
    public List<string> EncryptionAlgorithmsServerToClient;
    public List<string> MacAlgorithmsClientToServer;
    public List<string> MacAlgorithmsServerToClient;
    public List<string> CompressionAlgorithmsClientToServer;
    public List<string> CompressionAlgorithmsServerToClient;
    public List<string> LanguagesClientToServer;
    public List<string> LanguagesServerToClient;
    public bool FirstKeyExchangePacketFollows;
    public int Reserved;

    /// <summary>
    /// PacketLength is set only through SetPacketLength, and DoRead reads it to size RawData.
    /// </summary>
    public int PacketLength;
    /// <summary>
    /// RawData holds the message ID byte followed by the serialized body, and it is refreshed on
    /// every read and write.
    /// </summary>
    public byte[] RawData;

    /// <summary>
    /// Passing null means there is no generator, so the cookie stays as allocated until DoRead
    /// fills it.
    /// </summary>
    public KeyExchangeInitializationPayload()
      : this( null )
    {
    }

    /// <summary>
    /// Uses the library's default method lists for each direction and empty language lists.
    /// </summary>
    public KeyExchangeInitializationPayload( RandomNumberGenerator random )
      : this( random,
      SSHKeyExchangeMethods.DefaultKeyExchangeMethods,
      SSHPublicKeyMethods.DefaultPublicKeyAlgorithms,
      SSHEncryptionMethods.DefaultEncryptionMethodsClientToServer,
      SSHEncryptionMethods.DefaultEncryptionMethodsServerToClient,
      SSHDataIntegrityMethods.DefaultDataIntegrityMethodsClientToServer,
      SSHDataIntegrityMethods.DefaultDataIntegrityMethodsServerToClient,
      SSHCompressionMethods.DefaultCompressionMethodsClientToServer,
      SSHCompressionMethods.DefaultCompressionMethodsServerToClient,
      new string[] { },
      new string[] { } )
    {
    }

    public KeyExchangeInitializationPayload( RandomNumberGenerator random,
      IEnumerable<string> keyExchangeAlgorithms,
      IEnumerable<string> serverHostKeyAlgorithms,
      IEnumerable<string> encryptionAlgorithmsClientToServer,
      IEnumerable<string> encryptionAlgorithmsServerToClient,
      IEnumerable<string> macAlgorithmsClientToServer,
      IEnumerable<string> macAlgorithmsServerToClient,
      IEnumerable<string> compressionAlgorithmsClientToServer,
      IEnumerable<string> compressionAlgorithmsServerToClient,
      IEnumerable<string> languagesClientToServer,
      IEnumerable<string> languagesServerToClient )
    {
      this.Cookie = new byte[CookieLength];

      // Without a generator, the cookie bytes are not randomized here.
      if( random != null )
        random.GetBytes( this.Cookie );

      // Each sequence is copied into a new list, so later changes to the caller's collection do
      // not affect this payload. A null sequence makes the List constructor throw.
      this.KeyExchangeAlgorithms = new List<string>( keyExchangeAlgorithms );
      this.ServerHostKeyAlgorithms = new List<string>( serverHostKeyAlgorithms );
      this.EncryptionAlgorithmsClientToServer = new List<string>( encryptionAlgorithmsClientToServer );
      this.EncryptionAlgorithmsServerToClient = new List<string>( encryptionAlgorithmsServerToClient );
      this.MacAlgorithmsClientToServer = new List<string>( macAlgorithmsClientToServer );
      this.MacAlgorithmsServerToClient = new List<string>( macAlgorithmsServerToClient );
      this.CompressionAlgorithmsClientToServer = new List<string>( compressionAlgorithmsClientToServer );
      this.CompressionAlgorithmsServerToClient = new List<string>( compressionAlgorithmsServerToClient );
      this.LanguagesClientToServer = new List<string>( languagesClientToServer );
      this.LanguagesServerToClient = new List<string>( languagesServerToClient );
      this.FirstKeyExchangePacketFollows = false;
      this.Reserved = 0;
    }

    public override byte ID
    {
      get
      {
        return PacketID;
      }
    }

    /// <summary>
    /// Stores the length for DoRead; writing does not use it.
    /// </summary>
    public override void SetPacketLength( int length )
    {
      PacketLength = length;
    }

    protected override int DoGetCurrentSize()
    {
      // 17 is the ID byte plus the 16-byte cookie, and the closing 5 is the 1-byte flag plus the
      // 4-byte reserved value. For example, if each of the ten lists measured 4 bytes, the total
      // would be 17 + 40 + 5 = 62.
      return 0
        + 17 // (sizeof(byte) + KeyExchangeInitializationPayload.CookieLength)
        + SSHNameList.GetSize( this.KeyExchangeAlgorithms )
        + SSHNameList.GetSize( this.ServerHostKeyAlgorithms )
        + SSHNameList.GetSize( this.EncryptionAlgorithmsClientToServer )
        + SSHNameList.GetSize( this.EncryptionAlgorithmsServerToClient )
        + SSHNameList.GetSize( this.MacAlgorithmsClientToServer )
        + SSHNameList.GetSize( this.MacAlgorithmsServerToClient )
        + SSHNameList.GetSize( this.CompressionAlgorithmsClientToServer )
        + SSHNameList.GetSize( this.CompressionAlgorithmsServerToClient )
        + SSHNameList.GetSize( this.LanguagesClientToServer )
        + SSHNameList.GetSize( this.LanguagesServerToClient )
        + 5; // (sizeof( bool ) + sizeof( uint ))
    }

    protected override void DoRead( Stream _stream, ref int count )
    {
      // The lists are emptied before parsing so they end up holding only names from this message.
      this.KeyExchangeAlgorithms.Clear();
      this.ServerHostKeyAlgorithms.Clear();
      this.EncryptionAlgorithmsClientToServer.Clear();
      this.EncryptionAlgorithmsServerToClient.Clear();
      this.MacAlgorithmsClientToServer.Clear();
      this.MacAlgorithmsServerToClient.Clear();
      this.CompressionAlgorithmsClientToServer.Clear();
      this.CompressionAlgorithmsServerToClient.Clear();
      this.LanguagesClientToServer.Clear();
      this.LanguagesServerToClient.Clear();

      // The body length is PacketLength minus count, and one extra slot is reserved at index 0 for
      // the message ID. For instance, with PacketLength 100 and count 10, the array is 91 bytes
      // and 90 body bytes are requested from the stream.
      int rawDataLength = (this.PacketLength - count) + 1;
      this.RawData = new byte[rawDataLength];
      // The ID is placed in the first slot by hand; only the body bytes come from the stream.
      RawData[0] = KeyExchangeInitializationPayload.PacketID;
      _stream.Read( this.RawData, 1, rawDataLength - 1 );

      // The fields are parsed from a read-only view over RawData that skips the ID byte, so the
      // bytes kept in RawData are exactly those parsed.
      using( MemoryStream stream = new MemoryStream( this.RawData, 1, rawDataLength - 1, false ) )
      {
        // count keeps advancing through these reads because it is passed by reference to each
        // reader.
        SSHByte.Read( stream, this.Cookie, 0, KeyExchangeInitializationPayload.CookieLength, ref count );
        SSHNameList.Read( stream, this.KeyExchangeAlgorithms, ref count );
        SSHNameList.Read( stream, this.ServerHostKeyAlgorithms, ref count );
        SSHNameList.Read( stream, this.EncryptionAlgorithmsClientToServer, ref count );
        SSHNameList.Read( stream, this.EncryptionAlgorithmsServerToClient, ref count );
        SSHNameList.Read( stream, this.MacAlgorithmsClientToServer, ref count );
        SSHNameList.Read( stream, this.MacAlgorithmsServerToClient, ref count );
        SSHNameList.Read( stream, this.CompressionAlgorithmsClientToServer, ref count );
        SSHNameList.Read( stream, this.CompressionAlgorithmsServerToClient, ref count );
        SSHNameList.Read( stream, this.LanguagesClientToServer, ref count );
        SSHNameList.Read( stream, this.LanguagesServerToClient, ref count );
        this.FirstKeyExchangePacketFollows = SSHBool.Read( stream, ref count );
        this.Reserved = SSHUInt32.Read( stream, ref count );
      }
    }

    protected override int DoWrite( Stream _stream )
    {
      uint size = 0;

      // Serialization goes through a memory buffer so the whole payload, ID included, can be
      // captured in RawData.
      using( MemoryStream buffer = new MemoryStream() )
      {
        // The ID byte goes into the buffer but is not added to size, so the return value counts
        // only the body.
        SSHByte.Write( KeyExchangeInitializationPayload.PacketID, buffer );
        size += (uint)SSHByte.Write( this.Cookie, buffer );
        size += (uint)SSHNameList.Write( buffer, this.KeyExchangeAlgorithms );
        size += (uint)SSHNameList.Write( buffer, this.ServerHostKeyAlgorithms );
        size += (uint)SSHNameList.Write( buffer, this.EncryptionAlgorithmsClientToServer );
        size += (uint)SSHNameList.Write( buffer, this.EncryptionAlgorithmsServerToClient );
        size += (uint)SSHNameList.Write( buffer, this.MacAlgorithmsClientToServer );
        size += (uint)SSHNameList.Write( buffer, this.MacAlgorithmsServerToClient );
        size += (uint)SSHNameList.Write( buffer, this.CompressionAlgorithmsClientToServer );
        size += (uint)SSHNameList.Write( buffer, this.CompressionAlgorithmsServerToClient );
        size += (uint)SSHNameList.Write( buffer, this.LanguagesClientToServer );
        size += (uint)SSHNameList.Write( buffer, this.LanguagesServerToClient );
        size += (uint)SSHBool.Write( this.FirstKeyExchangePacketFollows, buffer );
        size += (uint)SSHUInt32.Write( this.Reserved, buffer );

        this.RawData = buffer.ToArray();
      }

      // Only the body is written to the output, skipping RawData[0], which matches the size that
      // is returned.
      _stream.Write( this.RawData, 1, this.RawData.Length - 1 );
      return (int)size;
    }
  }
}
