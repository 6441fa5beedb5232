/**************************************************************************\

  Module:       SSHNameList.cs

  Description:  Comma-separated list of names encoded as an SSH string.

\**************************************************************************/

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace Xceed.SSH.Core
{
  /// <summary>
  /// A list of names whose wire form is one SSH string holding the names joined by commas. ASCII is
  /// used unless an encoding is passed.
  /// </summary>
  public class SSHNameList
  {
    protected const char SeparatorChar = ',';
    protected const string SeparatorString = ",";
    /// <summary>
    /// The comma as a raw byte. The cast is exact because the comma is an ASCII character.
    /// </summary>
    protected const byte SeparatorByte = (byte)SSHNameList.SeparatorChar;
    protected const int SeparatorByteCount = 1;

    /// <summary>
    /// A public, mutable list. Write, Find and ToString read it at the time they are called.
    /// </summary>
    public List<string> Names;

    public SSHNameList()
    {
      this.Names = new List<string>();
    }

    public SSHNameList( System.Collections.Generic.IEnumerable<string> names )
    {
      this.Names = new List<string>( names );
    }

    /// <summary>
    /// Consumes one full name-list from the stream, both its length prefix and its body.
    /// </summary>
    public SSHNameList( Stream stream )
    {
      string[] localNames = SSHNameList.Read( stream );
      this.Names = new List<string>( localNames );
    }

    public static int GetSize( System.Collections.Generic.IEnumerable<string> names )
    {
      return SSHNameList.GetSize( names, SSHNameList.Encoding );
    }

    /// <summary>
    /// Size is 4 bytes of length prefix, plus each name's encoded bytes, plus one separator between
    /// each pair. Example: {"aes","ctr"} in ASCII gives 4+3+3+1 = 11. An empty list gives 4.
    /// </summary>
    public static int GetSize( System.Collections.Generic.IEnumerable<string> names, System.Text.Encoding encoding )
    {
      uint byteCount = SSHUInt32.SizeU;

      //we'll do this ourselves
      uint numItems = 0;
      foreach( string name in names )
      {
        byteCount += (uint)encoding.GetByteCount( name );
        numItems++;
      }

      //add in the separators
      if( numItems > 0 )
        byteCount += numItems - 1;

      return (int)byteCount;
    }

    public static string[] Read( byte[] buffer, int bufferOffset, int bufferCount )
    {
      int count = 0;
      return SSHNameList.Read( buffer, bufferOffset, bufferCount, ref count );
    }

    public static string[] Read( byte[] buffer, int bufferOffset, int bufferCount, ref int count )
    {
      string names = SSHString.Read( buffer, bufferOffset, bufferCount, SSHNameList.Encoding, ref count );
      // Splitting an empty string gives one empty entry, not an empty array, so a zero-length
      // name-list reads back as [""]. Two commas in a row likewise give an empty name.
      return names.Split( SSHNameList.SeparatorChar );
    }

    public static string[] Read( byte[] buffer, int bufferOffset, int bufferCount, Encoding encoding, ref int count )
    {
      string names = SSHString.Read( buffer, bufferOffset, bufferCount, encoding, ref count );
      // Same as above with a caller-chosen encoding. The count grows by the body length only, as
      // the buffer overload of SSHString.Read does not count the prefix.
      return names.Split( SSHNameList.SeparatorChar );
    }

    public static string[] Read( Stream stream )
    {
      int count = 0;
      return SSHNameList.Read( stream, ref count );
    }

    public static string[] Read( Stream stream, ref int count )
    {
      return SSHNameList.Read( stream, SSHNameList.Encoding, ref count );
    }

    public static string[] Read( Stream stream, Encoding encoding, ref int count )
    {
      string names = SSHString.Read( stream, encoding, ref count );
      // The stream path counts the 4 prefix bytes as well as the body, unlike the buffer overloads
      // above.
      return names.Split( SSHNameList.SeparatorChar );
    }

    public static int Read( Stream stream, ICollection<string> names )
    {
      int count = 0;

      string[] localNames = SSHNameList.Read( stream, ref count );

      foreach( string name in localNames )
      {
        names.Add( name );
      }

      // The result is the number of bytes consumed, including the length prefix.
      return count;
    }

    public static void Read( Stream stream, ICollection<string> names, ref int count )
    {
      SSHNameList.Read( stream, names, SSHNameList.Encoding, ref count );
    }

    public static void Read( Stream stream, ICollection<string> names, Encoding encoding, ref int count )
    {
      string[] localNames = SSHNameList.Read( stream, encoding, ref count );

      foreach( string name in localNames )
      {
        // Names are added to the caller's collection without clearing it first, so existing
        // entries and duplicates stay.
        names.Add( name );
      }
    }

    public int Write( Stream stream )
    {
      // A snapshot of Names is written, so changes to the list during the write do not affect the
      // output.
      var names = this.Names.ToArray();
      return SSHNameList.Write( stream, names );
    }

    public static int Write( Stream stream, List<string> names )
    {
      return ( SSHNameList.Write( stream, SSHNameList.Encoding, names ) );
    }

    public static int Write( Stream stream, Encoding encoding, List<string> names )
    {
      var localNames = names.ToArray();

      return SSHNameList.Write( stream, encoding, localNames );
    }

    public static int Write( Stream stream, params string[] names )
    {
      return SSHNameList.Write( stream, SSHNameList.Encoding, names );
    }

    public static int Write( Stream stream, Encoding encoding, params string[] names )
    {
      // A null array is written as an empty string, which is a 4-byte zero length and no body.
      if( names == null )
        names = new string[ 0 ];

      // Names are not escaped, so a name that contains a comma is split into several names when
      // read back.
      string allNames = string.Join( SSHNameList.SeparatorString, names );
      // Returns 4 plus the encoded length of the joined text.
      return SSHString.Write( allNames, encoding, stream );
    }

    public bool Find( string name )
    {
      return ( SSHNameList.Find( name, this.Names ) );
    }

    public static bool Find( string name, IEnumerable<string> names )
    {
      // Matching is ordinal and case-sensitive. A null list, or a null or empty name, returns
      // false, so an empty entry can never be found.
      if( ( names != null ) && ( !string.IsNullOrEmpty( name ) ) )
      {
        foreach( string tempName in names )
        {
          if( StringComparer.Ordinal.Compare( name, tempName ) == 0 )
            return true;
        }
      }

      return false;
    }

    public static string ToString( IEnumerable<string> names )
    {
      return SSHNameList.ToString( names, SSHNameList.SeparatorString );
    }

    public static string ToString( IEnumerable<string> names, string separator )
    {
      StringBuilder buffer = new StringBuilder();
      // The flag starts false and is set after the first name, which puts the separator between
      // names only. Example: {"a","","b"} gives "a,<empty string>,b".
      bool first = false;

      if( names != null )
      {
        foreach( string name in names )
        {
          if( first )
            buffer.Append( separator );
          else
            first = true;

          // Empty and null entries are shown as a placeholder so they stay visible in text meant
          // for reading.
          if( string.IsNullOrEmpty( name ) )
            buffer.Append( "<empty string>" );
          else
            buffer.Append( name );
        }
      }

      return buffer.ToString();
    }

    public override string ToString()
    {
      return SSHNameList.ToString( this.Names, SSHNameList.SeparatorString );
    }

    /// <summary>
    /// The default encoding for every overload that takes none. The standard ASCII encoding turns
    /// characters outside ASCII into '?'.
    /// </summary>
    protected static readonly Encoding Encoding = Encoding.ASCII;
  }
}
