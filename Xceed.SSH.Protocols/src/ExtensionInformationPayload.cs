/*
 * Extension information message with ID 7: a 32-bit count followed by that many extensions, each
 * an extension name and its own data. On read, each name is passed to
 * DefaultSSHExtensionPayloadFactory, and the returned object then reads its own data. On write,
 * each extension writes its name and data itself. NumExtensions, not the array length, drives
 * sizing and writing, so the two must agree before sending. FindExtension looks an entry up by
 * exact name, and ToString lists entries one per line.
 */
namespace Xceed.SSH.Protocols
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Text;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  [DebuggerStepThrough()]
  public class ExtensionInformationPayload : SSHPacketPayload
  {
    public const byte PacketID = 7;

    // Public members 
    public int NumExtensions;
    /// <summary>
    /// Must hold at least NumExtensions non-null entries before sizing or writing.
    /// </summary>
    public SSHExtensionPayload[] Extensions;

    // Constructors / Finalizer
    public ExtensionInformationPayload()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // Summed as uint and cast back to int only at the end.
      uint size = 0;

      // Extensions count
      size += SSHUInt32.Size;

      for (int i = 0; i < NumExtensions; i++)
      {
        // A null entry throws SSHException naming its index.
        if (Extensions[i] == null)
          throw new SSHException(
            "SSHExtensionPayload object is null at index {0}", i);

        size += (uint) Extensions[i].GetCurrentSize();
      }
      
      return (int) size;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      NumExtensions = SSHUInt32.Read(stream, ref count);
      // A negative count throws before any extension is read.
      if (NumExtensions < 0)
        throw new SSHException(
          "Invalid extension count {0}", NumExtensions);

      List<SSHExtensionPayload> extensions = new List<SSHExtensionPayload>();
      for (int i = 0; i < NumExtensions; i++)
      {
        string extensionName = SSHString.Read(stream, Encoding.ASCII, ref count);
        // The name is consumed here to choose the payload class; a name the factory does not know
        // yields null, and the read stops with an exception.
        SSHExtensionPayload extensionPayload = 
          DefaultSSHExtensionPayloadFactory.Create(extensionName);
        if (extensionPayload == null)
          throw new SSHException(
            "Could not create a suitable " +
            "SSHExtensionPayload object from name {0}", extensionName);

        // The name is already consumed, so the extension is told to skip it and starts reading at
        // its own data.
        extensionPayload.SkipExtensionNameRead = true;
        extensionPayload.ReadPayload(stream, ref count);
        extensions.Add(extensionPayload);
      }
      // Extensions is replaced only after every entry has been parsed, so on an exception it keeps
      // its earlier value, although NumExtensions has already been overwritten.
      Extensions = extensions.ToArray();
    }

    protected override int DoWrite(Stream stream)
    {
      uint count = 0;

      count += (uint)SSHUInt32.Write(NumExtensions, stream);
      for (int i = 0; i < NumExtensions; i++)
      {
        if (Extensions[i] == null)
          throw new SSHException(
            "SSHExtensionPayload object is null at index {0}", i);

        // SSHExtensionPayload.WritePayload writes
        //   extension name and extension data.
        // This is exactly what we need for this packet.
        count += (uint) Extensions[i].WritePayload(stream);
      }
      
      return (int) count;
    }
    
    /// <summary>
    /// Returns the first extension whose name matches exactly and case-sensitively, cast to T. A
    /// null Extensions array, a null or empty name, or no match returns default(T), which is null.
    /// A match that is not a T makes the cast throw InvalidCastException.
    /// </summary>
    public T FindExtension<T>(string extensionName) where T : SSHExtensionPayload
    {
      if (Extensions != null && !String.IsNullOrEmpty(extensionName))
      {
        int extensionCount = Extensions.Length;
        SSHExtensionPayload extension;
        for (int i = 0; i < extensionCount; i++)
        {
          extension = Extensions[i];
          // Ordinal comparison, so "Ping" and "ping" are different names.
          if (StringComparer.Ordinal.Compare(extension.ExtensionName, extensionName) == 0)
            return (T)(object)extension;
        }
      }

      return default(T);
    }

    public override string ToString()
    {
      return this.ToString(String.Empty);
    }

    /// <summary>
    /// Each extension's text is preceded by prefix, with a line break between entries and none
    /// after the last. For example, two extensions shown as A and B with prefix "  " give "  A", a
    /// line break, then "  B". A null Extensions array returns an empty string, and a null prefix
    /// acts as empty.
    /// </summary>
    public string ToString(string prefix)
    {
      string returnedStr = String.Empty;
      if (this.Extensions != null)
      {
        SSHExtensionPayload extension;
        StringBuilder strBuilder = new StringBuilder();
        int extensionCount = this.Extensions.Length;

        if (prefix == null)
          prefix = String.Empty;

        for (int i = 0; i < extensionCount; i++)
        {
          extension = this.Extensions[i];
          strBuilder.Append(prefix);
          strBuilder.Append(extension.ToString());
          // Skips the line break after the last entry, so the result has no trailing newline.
          if (((i + 1) < extensionCount))
            strBuilder.AppendLine();
        }

        returnedStr = strBuilder.ToString();
      }

      return returnedStr;
    }

    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
