/*
 * Channel data messages whose payload is a length-prefixed byte string, sent from a window into a
 * caller-supplied array. ChannelDataPayloadBase declares the members that window flow control
 * uses: GetPacketOverhead and ComputeWindowDataConsumption, plus SetDataWindow to choose the slice
 * to send. ChannelDataPayload reads the whole string on receipt and then resets the window to
 * cover all of it. On send it writes only the m_count bytes starting at m_offset.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class ChannelDataPayload : ChannelDataPayloadBase
  {
    // Public Static members 
    public const byte PacketID = 94;
    /// <summary>
    /// Fixed bytes around the data: one for the message ID, four for the recipient channel and four
    /// for the string length.
    /// </summary>
    public const int BaseSize = 1 + 4 + 4;

    // Private/Protected instance members 
    private byte[] m_data;
    private int m_offset;
    private int m_count;

    // Constructors / Finalizer
    public ChannelDataPayload()
    {
    }

    // Public instance methods 
    public override int GetPacketOverhead()
    {
      return ChannelDataPayload.BaseSize;
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0
        + base.DoGetCurrentSize()
        + SSHString.GetSize(m_data, m_count)
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      base.DoRead(stream, ref count);

      SSHString.Read(stream, out m_data, ref count);

      // Reading replaces the array, so the window is reset to span the whole new array, since a
      // count of -1 selects everything.
      this.SetDataWindow(0, -1);
    }

    protected override int DoWrite(Stream stream)
    {
      return 0
        + base.DoWrite(stream)
        + SSHString.Write(m_data, m_offset, m_count, stream)
        ;
    }

    // Properties 
    public byte[] Data
    {
      get { return m_data; }
      set { this.SetData(value, 0, -1); }
    }

    /// <summary>
    /// Only the data bytes in the window count against the channel window; the header bytes are
    /// reported separately by GetPacketOverhead.
    /// </summary>
    public override int ComputeWindowDataConsumption()
    {
      return m_count;
    }

    public void SetData(byte[] data, int offset, int count)
    {
      m_data = data;
      this.SetDataWindow(offset, count);
    }

    /// <summary>
    /// A negative count selects the whole array from index zero and ignores offset; for example,
    /// SetDataWindow(10, -1) on a 100-byte array gives offset 0 and count 100. In that case m_data
    /// must already be set, because its Length is read.
    /// </summary>
    public override void SetDataWindow(int offset, int count)
    {
      if (count < 0)
      {
        m_offset = 0;
        m_count = m_data.Length;
      }
      else
      {
        m_offset = offset;
        m_count = count;
      }
    }

    public override byte ID
    {
      get { return PacketID; }
    }
  }

  /// <summary>
  /// Common base that lets window code size and slice either data payload type without knowing
  /// which one it holds.
  /// </summary>
  public abstract class ChannelDataPayloadBase : ChannelPayload, ISSHConnectionProtocolChannelWindowDataConsumer
  {
    public ChannelDataPayloadBase()
    {
    }

    #region ISSHConnectionProtocolChannelWindowDataConsumer Members

    public abstract int GetPacketOverhead();
    public abstract int ComputeWindowDataConsumption();

    #endregion

    public abstract void SetDataWindow(int offset, int count);
  }
}
