// Stand-in for the maker's protocol library (IProtocol, Protocol, IWire): one end of a connection; it owns the
// serializers, the id counter, the scheduler where received messages are handled and the wire that carries them.
using System;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework
#else
namespace JetBrains.Rd
#endif
{
  public interface IRdDynamic
  {
    IProtocol Proto { get; }
    string Location { get; }
  }

  public interface IRdWireable : IRdDynamic
  {
    RdId RdId { get; }
    /// <summary>Called on the wire's thread with the payload of one message to this entity.</summary>
    void OnWireReceived(UnsafeReader reader);
  }

  public interface IWire
  {
    void Send(RdId id, Action<UnsafeWriter> writer);
    void Advise(Lifetime lifetime, IRdWireable entity);
    IViewableProperty<bool> Connected { get; }
  }

  public interface IProtocol : IRdDynamic
  {
    string Name { get; }
    ISerializers Serializers { get; }
    IIdentities Identities { get; }
    IScheduler Scheduler { get; }
    IWire Wire { get; }
    SerializationCtx SerializationContext { get; }
  }

  public class Protocol : IProtocol
  {
    public Protocol(string name, ISerializers serializers, IIdentities identities, IScheduler scheduler, IWire wire, Lifetime lifetime)
    {
      Name = name;
      Serializers = serializers;
      Identities = identities;
      Scheduler = scheduler;
      Wire = wire;
      SerializationContext = new SerializationCtx(serializers);
    }

    /// <summary>The older form: the wire is made by a factory that gets the protocol it serves.</summary>
    public Protocol(ISerializers serializers, IIdentities identities, IScheduler scheduler, Func<IProtocol, IWire> wireFactory)
      : this("Protocol", serializers, identities, scheduler, null, Lifetime.Eternal)
    {
      Wire = wireFactory(this);
    }

    public string Name { get; }
    public ISerializers Serializers { get; }
    public IIdentities Identities { get; }
    public IScheduler Scheduler { get; }
    public IWire Wire { get; }
    public SerializationCtx SerializationContext { get; }

    public IProtocol Proto => this;
    public string Location => "";

    public override string ToString() => Name;
  }
}
