// Stand-in for the maker's protocol library (serialization contracts): the reader and writer delegates that
// generated models pass around, the context they get, and the registry of polymorphic types.
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework
#else
namespace JetBrains.Rd
#endif
{
  public delegate T CtxReadDelegate<T>(SerializationCtx ctx, UnsafeReader reader);

  public delegate void CtxWriteDelegate<in T>(SerializationCtx ctx, UnsafeWriter writer, T value);

  public readonly struct SerializationCtx
  {
    public SerializationCtx(ISerializers serializers)
    {
      Serializers = serializers;
    }

    public ISerializers Serializers { get; }
  }

  /// <summary>Reads and writes values whose concrete type is known only at run time, by a type id that both
  /// sides derive from the registered type's name.</summary>
  public interface ISerializers
  {
    void Register<T>(CtxReadDelegate<T> reader, CtxWriteDelegate<T> writer, long? predefinedId = null);
    void RegisterEnum<T>() where T : struct;
    T Read<T>(SerializationCtx ctx, UnsafeReader reader);
    void Write<T>(SerializationCtx ctx, UnsafeWriter writer, T value);
  }
}
