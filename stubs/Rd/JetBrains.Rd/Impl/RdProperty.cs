// Stand-in for the maker's protocol library (IRdProperty, RdProperty): a viewable property
// whose value, set on either side, is sent to the other; a value that is itself a protocol node is identified
// and bound under the property, and unbound when it is replaced.
using System;
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Util
{
  public interface IRdProperty<T> : IViewableProperty<T>, Base.IRdBindable
  {
  }
}

namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Util
{
  public interface IRdProperty<T> : IViewableProperty<T>, Base.IRdBindable
  {
  }
}

namespace JetBrains.Rd.Impl
#endif
{
  public class RdProperty<T> : RdReactiveBase, IRdProperty<T>
  {
    private readonly ViewableProperty<T> myProperty = new ViewableProperty<T>();
    private LifetimeDefinition myValueLifetime;
    private bool mySendOnBind;

    public RdProperty(CtxReadDelegate<T> readValue, CtxWriteDelegate<T> writeValue)
    {
      ReadValueDelegate = readValue;
      WriteValueDelegate = writeValue;
    }

    public CtxReadDelegate<T> ReadValueDelegate { get; }
    public CtxWriteDelegate<T> WriteValueDelegate { get; }

    public T Value
    {
      get => myProperty.Value;
      set => Set(value, false);
    }

    public bool HasValue => myProperty.HasValue;
    public ISource<T> Change => myProperty.Change;

    public void Advise(Lifetime lifetime, Action<T> handler) => myProperty.Advise(lifetime, handler);

    private void Set(T value, bool received)
    {
      if (myProperty.HasValue && EqualityComparer<T>.Default.Equals(myProperty.Value, value)) return;
      if (IsBound)
      {
        BindValue(value);
        if (!received) Send(writer => WriteValueDelegate(SerializationContext, writer, value));
      }
      else if (!received)
        mySendOnBind = true;
      myProperty.Value = value;
    }

    private void BindValue(T value)
    {
      myValueLifetime?.Terminate();
      myValueLifetime = null;
      if (!(value is Base.IRdBindable bindable)) return;
      RdBindableEx.IdentifyValue(value, Proto.Identities);
      myValueLifetime = new LifetimeDefinition(BindLifetime);
      bindable.Bind(myValueLifetime.Lifetime, this, "$");
    }

    protected override void Init(Lifetime lifetime)
    {
      base.Init(lifetime);
      if (!HasValue) return;
      var value = Value;
      BindValue(value);
      if (mySendOnBind) Send(writer => WriteValueDelegate(SerializationContext, writer, value));
    }

    public override void OnWireReceived(UnsafeReader reader) => Schedule(() => Set(ReadValueDelegate(SerializationContext, reader), true));

    public override void Print(PrettyPrinter printer)
    {
      printer.Print("RdProperty (" + RdId + ") = ");
      if (HasValue) Value.PrintEx(printer);
      else printer.Print("<not set>");
    }

    public static RdProperty<T> Read(SerializationCtx ctx, UnsafeReader reader, CtxReadDelegate<T> readValue, CtxWriteDelegate<T> writeValue) =>
      new RdProperty<T>(readValue, writeValue).WithId(RdId.Read(reader));

    public static void Write(SerializationCtx ctx, UnsafeWriter writer, RdProperty<T> value) => value.RdId.Write(writer);
  }
}
