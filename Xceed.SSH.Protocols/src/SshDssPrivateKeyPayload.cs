/*
 * Holds a DSS private key as one byte array that is sized, read and written as a single
 * multiple-precision integer and zeroed when disposed or finalized. DoRead and the base class
 * byte-array overloads all fill the array through PopulatePrivateKeyData. The class has no
 * constructor of its own, so the array stays null until it is read or assigned.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshDssPrivateKeyPayload : SshPrivateKeyPayload
  {
    #region Fields declaration

    public byte[] DssPrivateKey = null;

    #endregion Fields declaration

    #region Constructors/Destructor

    ~SshDssPrivateKeyPayload()
    {
      this.Dispose( false );
    }

    #endregion Constructors/Destructor

    #region Public Methods

    public override void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Dispose and the finalizer share this wipe. Clearing before dropping the reference overwrites
    /// the key bytes in memory, and a repeat call sees null and skips.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( this.DssPrivateKey != null )
      {
        Array.Clear( this.DssPrivateKey, 0, this.DssPrivateKey.Length );
      }

      this.DssPrivateKey = null;
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return @"ssh-dss";
      }
    }

    #endregion Public Methods

    #region SSHPayload OverrideS

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHMPInt.GetSize( this.DssPrivateKey );

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.PopulatePrivateKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHMPInt.Write( this.DssPrivateKey, stream );

      return offset;
    }

    #endregion SSHPayload OverrideS

    #region SSHPrivateKeyPayload OverrideS

    public override void PopulatePrivateKeyData( Stream stream, ref int count )
    {
      SSHMPInt.Read( stream, out this.DssPrivateKey, false, ref count );
    }

    #endregion SSHPrivateKeyPayload OverrideS
  }
}
