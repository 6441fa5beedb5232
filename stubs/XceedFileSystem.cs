/*
 * Stand-in for the vendor file-system component (namespace Xceed.FileSystem), which cannot be had
 * here. It holds only the members AlreTor calls. The vendor licence check stays in force: no key
 * can be validated by this stand-in, so creating any file or folder item always fails with a
 * LicenseException.
 */
using System;
using System.ComponentModel;

namespace Xceed.FileSystem
{
   public static class Licenser
   {
      public static string LicenseKey { get; set; }

      internal static LicenseException Refuse( Type type ) => new LicenseException( type );
   }

   public class NameFilter
   {
      public NameFilter( string mask ) => this.Mask = mask;

      public string Mask { get; }
   }

   public abstract class AbstractFile
   {
      protected AbstractFile() => throw Licenser.Refuse( this.GetType() );

      public string Name { get; }
      public string FullName { get; }
      public long Size { get; }

      public void CopyTo( AbstractFolder destination, bool overwrite ) => throw Licenser.Refuse( this.GetType() );
      public void CopyTo( AbstractFile destination, bool overwrite ) => throw Licenser.Refuse( this.GetType() );
      public void Delete() => throw Licenser.Refuse( this.GetType() );
   }

   public abstract class AbstractFolder
   {
      protected AbstractFolder() => throw Licenser.Refuse( this.GetType() );

      public string FullName { get; }
      public string HostedFullName { get; }

      public AbstractFile[] GetFiles( bool recursive, params object[] filters ) => throw Licenser.Refuse( this.GetType() );
   }

   public class DiskFile : AbstractFile
   {
      public DiskFile( string fullName ) { }
   }

   public class DiskFolder : AbstractFolder
   {
      public DiskFolder( string fullName ) { }
   }
}
