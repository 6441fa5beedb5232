/*
 * Picks the payload object that will hold one SSH extension, keyed by its name. "server-sig-algs"
 * gets a dedicated payload. Every other non-empty name gets an UnknownExtensionPayload that
 * carries that name, so only null or empty input gives null.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class DefaultSSHExtensionPayloadFactory
  {
    public static SSHExtensionPayload Create( string extensionName )
    {
      SSHExtensionPayload payload = null;

      if( string.IsNullOrEmpty( extensionName ) )
        return payload;

      // Both payload types pass true to their base constructor. Their reads therefore begin after
      // the name, which was already used here to choose the type.
      if( StringComparer.Ordinal.Compare( extensionName, "server-sig-algs" ) == 0 )
        payload = new ServerPublicKeySignatureAlgorithmsExtensionPayload();
      else
        payload = new UnknownExtensionPayload( extensionName );

      return payload;
    }
  }
}
