/**************************************************************************\

  Module:       SSHPacketTyped.cs

  Description:  Packet holding a typed payload.

\**************************************************************************/



namespace Xceed.SSH.Core
{
  public class SSHPacket<PayloadType> : SSHPacket
    where PayloadType : SSHPacketPayload, new()
  {
    public SSHPacket()
    {
      this.PayloadInternal = new PayloadType();
    }

    public SSHPacket( PayloadType payload )
    {
      this.PayloadInternal = payload;
    }

    public override SSHPacketPayload OpaquePayload
    {
      get
      {
        return this.PayloadInternal;
      }
    }

    public PayloadType Payload
    {
      get
      {
        return this.PayloadInternal;
      }
    }

    protected PayloadType PayloadInternal;
  }

}
