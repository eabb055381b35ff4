// Stand-in for the maker's protocol library (RdReactiveBase): a bound node that talks over the wire under its
// RdId; received messages are handled on the protocol's scheduler.
using System;
using JetBrains.Lifetimes;
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Base
#else
namespace JetBrains.Rd.Base
#endif
{
  public abstract class RdReactiveBase : RdBindableBase, IRdWireable
  {
    /// <summary>Kept for the generated models; handlers run on the protocol's scheduler either way.</summary>
    public bool Async { get; set; }

    public bool OptimizeNested { get; set; }

    protected SerializationCtx SerializationContext => Proto.SerializationContext;

    protected override void Init(Lifetime lifetime)
    {
      if (RdId.IsNil)
        throw new InvalidOperationException($"{GetType().Name} at {Location} is bound without an id");
      Proto.Wire.Advise(lifetime, this);
    }

    public abstract void OnWireReceived(UnsafeReader reader);

    protected void Send(Action<UnsafeWriter> write) => Proto.Wire.Send(RdId, write);

    /// <summary>Runs the action on the protocol's scheduler while this node is bound.</summary>
    protected void Schedule(Action action)
    {
      var proto = Proto;
      if (proto == null) return;
      proto.Scheduler.Queue(() =>
      {
        if (IsBound) action();
      });
    }
  }
}
