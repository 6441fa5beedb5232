/*
 * Channel extended-data message with ID 95: like ChannelDataPayload, but a 32-bit DataTypeCode is
 * written between the recipient channel and the data string. The window handling is the same.
 * Reading takes the whole string and resets the window to cover it, writing sends only the
 * selected slice, and only the slice length counts against the channel window.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class ChannelExtendedDataPayload : ChannelDataPayloadBase
  {
    // Public Static members 
    public const byte PacketID = 95;
    /// <summary>
    /// One more four-byte field than ChannelDataPayload.BaseSize, for DataTypeCode.
    /// </summary>
    public const int BaseSize = 1 + 4 + 4 + 4;

    // Public members 
    public int DataTypeCode;

    // Private/Protected instance members 
    public byte[] m_data;
    private int m_offset;
    private int m_count;

    // Constructors / Finalizer
    public ChannelExtendedDataPayload()
    {
      // New instances carry type code 1 unless the caller changes it.
      DataTypeCode = 1;
    }

    // Public instance methods 
    public override int GetPacketOverhead()
    {
      return ChannelExtendedDataPayload.BaseSize;
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0
        + base.DoGetCurrentSize()
        + 4
        + SSHString.GetSize(m_data, m_count);
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      base.DoRead(stream, ref count);

      // The type code precedes the string, in the same order DoWrite uses.
      DataTypeCode = SSHUInt32.Read(stream, ref count);
      SSHString.Read(stream, out m_data, ref count);

      this.SetDataWindow(0, -1);
    }

    protected override int DoWrite(Stream stream)
    {
      return 0
        + base.DoWrite(stream)
        + SSHUInt32.Write(DataTypeCode, stream)
        + SSHString.Write(m_data, m_offset, m_count, stream)
        ;
    }

    // Properties 
    public byte[] Data
    {
      get { return m_data; }
      set { this.SetData(value, 0, -1); }
    }

    public override int ComputeWindowDataConsumption()
    {
      return m_count;
    }

    public void SetData(byte[] data, int offset, int count)
    {
      m_data = data;
      this.SetDataWindow(offset, count);
    }

    public override void SetDataWindow(int offset, int count)
    {
      // A negative count selects the whole array from zero and ignores offset, so m_data must be
      // set before this runs.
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
}
