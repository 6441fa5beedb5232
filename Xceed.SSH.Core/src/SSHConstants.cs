/*
 * SSH message numbers (RFC 4250, 4253, 4254, 4419) under the names the packet and key exchange code
 * uses, both as byte constants and as enums for tracing.
 */
namespace Xceed.SSH.Core
{
  public static class SSHConstants
  {
    /// <summary>
    /// Only the global request and channel message numbers exist as byte constants, for comparing
    /// against a raw message byte; their values match the PacketID members of the same name.
    /// </summary>
    public const byte SSH_MSG_GLOBAL_REQUEST = 80;
    public const byte SSH_MSG_CHANNEL_OPEN = 90;
    public const byte SSH_MSG_CHANNEL_OPEN_CONFIRMATION = 91;
    public const byte SSH_MSG_CHANNEL_OPEN_FAILURE = 92;
    public const byte SSH_MSG_CHANNEL_WINDOW_ADJUST = 93;
    public const byte SSH_MSG_CHANNEL_DATA = 94;
    public const byte SSH_MSG_CHANNEL_EOF = 96;
    public const byte SSH_MSG_CHANNEL_CLOSE = 97;
    public const byte SSH_MSG_CHANNEL_REQUEST = 98;
    public const byte SSH_MSG_CHANNEL_SUCCESS = 99;
    public const byte SSH_MSG_CHANNEL_FAILURE = 100;

    /// <summary>
    /// Message numbers shared by every session, whatever key exchange was negotiated; 30 to 49 are
    /// left out because their meaning depends on that exchange.
    /// </summary>
    public enum PacketID : byte
    {
      SSH_MSG_DISCONNECT = 1,
      SSH_MSG_IGNORE = 2,
      SSH_MSG_UNIMPLEMENTED = 3,
      SSH_MSG_DEBUG = 4,
      SSH_MSG_SERVICE_REQUEST = 5,
      SSH_MSG_SERVICE_ACCEPT = 6,
      SSH_MSG_EXT_INFO = 7,
      SSH_MSG_KEXINIT = 20,
      SSH_MSG_NEWKEYS = 21,
      SSH_MSG_USERAUTH_REQUEST = 50,
      SSH_MSG_USERAUTH_FAILURE = 51,
      SSH_MSG_USERAUTH_SUCCESS = 52,
      SSH_MSG_USERAUTH_BANNER = 53,
      SSH_MSG_GLOBAL_REQUEST = 80,
      SSH_MSG_REQUEST_SUCCESS = 81,
      SSH_MSG_REQUEST_FAILURE = 82,
      SSH_MSG_CHANNEL_OPEN = 90,
      SSH_MSG_CHANNEL_OPEN_CONFIRMATION = 91,
      SSH_MSG_CHANNEL_OPEN_FAILURE = 92,
      SSH_MSG_CHANNEL_WINDOW_ADJUST = 93,
      SSH_MSG_CHANNEL_DATA = 94,
      SSH_MSG_CHANNEL_EXTENDED_DATA = 95,
      SSH_MSG_CHANNEL_EOF = 96,
      SSH_MSG_CHANNEL_CLOSE = 97,
      SSH_MSG_CHANNEL_REQUEST = 98,
      SSH_MSG_CHANNEL_SUCCESS = 99,
      SSH_MSG_CHANNEL_FAILURE = 100
    }

    /// <summary>
    /// The fixed group exchange uses only 30 and 31, while the group exchange below reuses 30 and
    /// 31 for other messages, so the same byte is read through whichever enum matches the
    /// negotiated exchange.
    /// </summary>
    public enum DiffieHellmanFixedGroupKeyExchangePacketID : byte
    {
      KeyExchangeInitializationPacketID = 30,
      KeyExchangeReplyPacketID = 31
    }

    public enum DiffieHellmanGroupKeyExchangePacketID : byte
    {
      /// <summary>
      /// 30 is the older request carrying only a preferred group size; 34 carries minimum,
      /// preferred and maximum sizes.
      /// </summary>
      GroupExchangeRequestOldPacketID = 30,
      GroupExchangePrimeAndGeneratorPacketID = 31,
      GroupExchangeInitializationPacketID = 32,
      GroupExchangeReplyPacketID = 33,
      GroupExchangeRequestPacketID = 34
    }
  }
}
