// Stand-in for the maker's protocol library (RdSignal): a signal whose fired values reach the handlers on both
// sides.
using System;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Impl
#endif
{
  public class RdSignal<T> : RdReactiveBase, ISignal<T>
  {
    private readonly Signal<T> mySignal = new Signal<T>();

    public RdSignal(CtxReadDelegate<T> readValue, CtxWriteDelegate<T> writeValue)
    {
      ReadValueDelegate = readValue;
      WriteValueDelegate = writeValue;
    }

    public CtxReadDelegate<T> ReadValueDelegate { get; }
    public CtxWriteDelegate<T> WriteValueDelegate { get; }

    public void Fire(T value)
    {
      if (IsBound)
      {
        RdBindableEx.IdentifyValue(value, Proto.Identities);
        Send(writer => WriteValueDelegate(SerializationContext, writer, value));
      }
      mySignal.Fire(value);
    }

    public void Advise(Lifetime lifetime, Action<T> handler) => mySignal.Advise(lifetime, handler);

    public override void OnWireReceived(UnsafeReader reader) => Schedule(() => mySignal.Fire(ReadValueDelegate(SerializationContext, reader)));

    public override void Print(PrettyPrinter printer) => printer.Print("RdSignal (" + RdId + ")");

    public static RdSignal<T> Read(SerializationCtx ctx, UnsafeReader reader, CtxReadDelegate<T> readValue, CtxWriteDelegate<T> writeValue) =>
      new RdSignal<T>(readValue, writeValue).WithId(RdId.Read(reader));

    public static void Write(SerializationCtx ctx, UnsafeWriter writer, RdSignal<T> value) => value.RdId.Write(writer);
  }
}
