/**************************************************************************\

  Module:       SSHPacket.cs

  Description:  Base class for packets.

\**************************************************************************/

using System;

namespace Xceed.SSH.Core
{
  /// <summary>
  /// A non-generic base, so packets with any payload type can be handled through one type. The
  /// generic subclass below holds the typed payload.
  /// </summary>
  public abstract class SSHPacket : ISSHPacket
  {
    public static SSHPacket Create( Type payloadType )
    {
      // Builds SSHPacket<payloadType> by reflection using its parameterless constructor, which
      // creates a fresh payload. MakeGenericType throws ArgumentException if payloadType does not
      // derive from SSHPacketPayload or has no public parameterless constructor.
      return ( (SSHPacket)Activator.CreateInstance( typeof( SSHPacket<> ).MakeGenericType( payloadType ) ) );
    }

    public static SSHPacket Create( SSHPacketPayload payload )
    {
      Type payloadType = payload.GetType();
      // The payload's runtime type is used, so a derived payload gets a packet typed to its most
      // derived class. A null payload throws at GetType.
      return ( (SSHPacket)Activator.CreateInstance( typeof( SSHPacket<> ).MakeGenericType( payloadType ), payload ) );
    }

    /// <summary>
    /// Gives code that only knows the base type access to the payload, as SSHPacketPayload.
    /// </summary>
    public abstract SSHPacketPayload OpaquePayload
    {
      get;
    }

    /// <summary>
    /// Plain storage. Nothing in this class assigns, increments or checks it.
    /// </summary>
    public int SequenceNumber
    {
      get
      {
        return this.SequenceNumberInternal;
      }
      set
      {
        this.SequenceNumberInternal = value;
      }
    }

    public string IDString
    {
      get
      {
        return this.IDStringInternal;
      }
      set
      {
        this.IDStringInternal = value;
      }
    }

    protected SSHPacket()
    {
    }

    protected int SequenceNumberInternal;
    protected string IDStringInternal;

  }
}

namespace Xceed.SSH.Core
{
  /// <summary>
  /// The new() constraint lets the parameterless constructor create an empty payload, which a later
  /// read can fill.
  /// </summary>
  public class SSHPacket<PayloadType> : SSHPacket
    where PayloadType : SSHPacketPayload, new()
  {
    public SSHPacket()
    {
      this.PayloadInternal = new PayloadType();
    }

    public SSHPacket( PayloadType payload )
    {
      // The given instance is stored as is, with no null check.
      this.PayloadInternal = payload;
    }

    public override SSHPacketPayload OpaquePayload
    {
      get
      {
        return this.PayloadInternal;
      }
    }

    /// <summary>
    /// The same object that OpaquePayload returns, typed as PayloadType.
    /// </summary>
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
