namespace Xceed.SSH.Protocols
{
  // Marks a data integrity algorithm whose MAC covers the encrypted packet and leaves the packet
  // length unencrypted (the "-etm@openssh.com" MACs).
  public interface IEncryptThenMACAlgorithm
  {
  }
}
