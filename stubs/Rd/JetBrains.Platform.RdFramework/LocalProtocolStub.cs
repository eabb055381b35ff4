// Stand-in for the IDE platform's local protocol (JetBrains.Platform.RdFramework.LocalProtocolStub): a protocol with no
// other end, so that a front-end model can be bound and used inside one process. What is sent goes nowhere; queued work
// runs at once under the shell's lock.
using System;
using JetBrains.Application.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Serialization;

namespace JetBrains.Platform.RdFramework
{
  public class LocalProtocolStub : IProtocol
  {
    public LocalProtocolStub(IShellLocks locks)
    {
      Scheduler = new LocksScheduler(locks);
      SerializationContext = new SerializationCtx(Serializers);
    }

    public string Name => "LocalProtocolStub";
    public ISerializers Serializers { get; } = new Serializers();
    public IIdentities Identities { get; } = new Identities(IdKind.Client);
    public IScheduler Scheduler { get; }
    public IWire Wire { get; } = new NoWire();
    public SerializationCtx SerializationContext { get; }
    public IProtocol Proto => this;
    public string Location => "";

    private sealed class LocksScheduler : IScheduler
    {
      private readonly IShellLocks myLocks;

      public LocksScheduler(IShellLocks locks) => myLocks = locks;

      public void Queue(Action action) => myLocks.ExecuteOrQueue(Lifetime.Eternal, "LocalProtocolStub", action);
      public bool IsActive => true;
      public bool OutOfOrderExecution => false;
    }

    private sealed class NoWire : IWire
    {
      public void Send(RdId id, Action<UnsafeWriter> writer)
      {
      }

      public void Advise(Lifetime lifetime, IRdWireable entity)
      {
      }

      public IViewableProperty<bool> Connected { get; } = new ViewableProperty<bool>(false);
    }
  }
}
