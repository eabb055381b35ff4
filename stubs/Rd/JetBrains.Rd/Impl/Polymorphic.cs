// Stand-in for the maker's protocol library (Polymorphic): reads and writes a value of a registered type through
// the protocol's serializers, so that a slot declared with a base type carries any registered subtype.
#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Impl
#endif
{
  public static class Polymorphic<T>
  {
    public static readonly CtxReadDelegate<T> Read = (ctx, reader) => ctx.Serializers.Read<T>(ctx, reader);
    public static readonly CtxWriteDelegate<T> Write = (ctx, writer, value) => ctx.Serializers.Write(ctx, writer, value);
  }
}
