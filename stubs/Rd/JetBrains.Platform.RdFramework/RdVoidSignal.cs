// Stand-in for the maker's older protocol library (IVoidSink, RdVoidSignal): a protocol signal without a value.
using System;
using JetBrains.Lifetimes;
using JetBrains.Serialization;

namespace JetBrains.Platform.RdFramework
{
  /// <summary>
  /// A protocol signal with no value: Advise and Fire wrap RdSignal&lt;RdVoid&gt;, passing
  /// RdVoid.Instance.
  /// </summary>
  public interface IVoidSink
  {
    void Advise(Lifetime lifetime, Action handler);
    void Fire();
  }
}

namespace JetBrains.Platform.RdFramework.Impl
{
  public class RdVoidSignal : RdSignal<RdVoid>, IVoidSink
  {
    public RdVoidSignal() : base(Serializers.ReadVoid, Serializers.WriteVoid)
    {
    }

    public void Advise(Lifetime lifetime, Action handler) => Advise(lifetime, _ => handler());

    public void Fire() => Fire(RdVoid.Instance);

    public static RdVoidSignal Read(SerializationCtx ctx, UnsafeReader reader) => new RdVoidSignal().WithId(RdId.Read(reader));

    public static void Write(SerializationCtx ctx, UnsafeWriter writer, RdVoidSignal value) => value.RdId.Write(writer);
  }
}
