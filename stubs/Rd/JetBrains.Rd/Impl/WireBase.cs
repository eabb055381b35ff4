// Stand-in for the maker's protocol library (the wire's dispatch): a message is the RdId of its entity and a
// payload; it goes to the entity advised under that id, or waits until one is.
using System;
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Impl
#endif
{
  public abstract class WireBase : IWire
  {
    private readonly object myLock = new object();
    private readonly Dictionary<RdId, IRdWireable> myEntities = new Dictionary<RdId, IRdWireable>();
    private readonly Dictionary<RdId, List<byte[]>> myWaiting = new Dictionary<RdId, List<byte[]>>();

    public IViewableProperty<bool> Connected { get; } = new ViewableProperty<bool>(false);

    public void Send(RdId id, Action<UnsafeWriter> write)
    {
      var writer = new UnsafeWriter();
      id.Write(writer);
      write(writer);
      SendFrame(writer.ToArray());
    }

    protected abstract void SendFrame(byte[] frame);

    public void Advise(Lifetime lifetime, IRdWireable entity)
    {
      if (!lifetime.IsAlive) return;
      lock (myLock)
      {
        myEntities[entity.RdId] = entity;
        if (myWaiting.TryGetValue(entity.RdId, out var waiting))
        {
          myWaiting.Remove(entity.RdId);
          foreach (var frame in waiting)
            entity.OnWireReceived(new UnsafeReader(frame, 8, frame.Length - 8));
        }
      }
      lifetime.OnTermination(() =>
      {
        lock (myLock)
          if (myEntities.TryGetValue(entity.RdId, out var current) && ReferenceEquals(current, entity))
            myEntities.Remove(entity.RdId);
      });
    }

    /// <summary>Hands one received frame to its entity, in the order frames arrive.</summary>
    protected void Receive(byte[] frame)
    {
      var id = RdId.Read(new UnsafeReader(frame, 0, 8));
      lock (myLock)
      {
        if (myEntities.TryGetValue(id, out var entity))
          entity.OnWireReceived(new UnsafeReader(frame, 8, frame.Length - 8));
        else
        {
          if (!myWaiting.TryGetValue(id, out var waiting)) myWaiting[id] = waiting = new List<byte[]>();
          waiting.Add(frame);
        }
      }
    }
  }
}
