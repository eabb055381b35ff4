// Stand-in for the maker's protocol library (Serializers): readers and writers of the primitive values, and the
// registry of polymorphic types (a type id, FNV-1a of the type's name unless given, then the value; 0 for null).
using System;
using System.Collections.Generic;
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Impl
#endif
{
  public class Serializers : ISerializers
  {
    private readonly object myLock = new object();
    private readonly Dictionary<long, Func<SerializationCtx, UnsafeReader, object>> myReaders = new Dictionary<long, Func<SerializationCtx, UnsafeReader, object>>();
    private readonly Dictionary<Type, KeyValuePair<long, Action<SerializationCtx, UnsafeWriter, object>>> myWriters = new Dictionary<Type, KeyValuePair<long, Action<SerializationCtx, UnsafeWriter, object>>>();

    public void Register<T>(CtxReadDelegate<T> reader, CtxWriteDelegate<T> writer, long? predefinedId = null)
    {
      var id = predefinedId ?? new RdId(0).Mix(typeof(T).Name).Value;
      lock (myLock)
      {
        myReaders[id] = (ctx, r) => reader(ctx, r);
        myWriters[typeof(T)] = new KeyValuePair<long, Action<SerializationCtx, UnsafeWriter, object>>(id, (ctx, w, v) => writer(ctx, w, (T) v));
      }
    }

    public void RegisterEnum<T>() where T : struct => Register<T>(ReadEnum<T>, WriteEnum<T>);

    public T Read<T>(SerializationCtx ctx, UnsafeReader reader)
    {
      var id = reader.ReadLong();
      if (id == 0) return default(T);
      Func<SerializationCtx, UnsafeReader, object> read;
      lock (myLock)
        if (!myReaders.TryGetValue(id, out read))
          throw new InvalidOperationException($"No type is registered under id {id} (reading {typeof(T).Name})");
      return (T) read(ctx, reader);
    }

    public void Write<T>(SerializationCtx ctx, UnsafeWriter writer, T value)
    {
      if (value == null)
      {
        writer.Write(0L);
        return;
      }
      KeyValuePair<long, Action<SerializationCtx, UnsafeWriter, object>> entry;
      lock (myLock)
        if (!myWriters.TryGetValue(value.GetType(), out entry))
          throw new InvalidOperationException($"Type {value.GetType().Name} is not registered");
      writer.Write(entry.Key);
      entry.Value(ctx, writer, value);
    }

    public static readonly CtxReadDelegate<VoidValue> ReadVoid = (ctx, reader) => default(VoidValue);
    public static readonly CtxWriteDelegate<VoidValue> WriteVoid = (ctx, writer, value) => { };
    public static readonly CtxReadDelegate<bool> ReadBool = (ctx, reader) => reader.ReadBool();
    public static readonly CtxWriteDelegate<bool> WriteBool = (ctx, writer, value) => writer.Write(value);
    public static readonly CtxReadDelegate<int> ReadInt = (ctx, reader) => reader.ReadInt();
    public static readonly CtxWriteDelegate<int> WriteInt = (ctx, writer, value) => writer.Write(value);
    public static readonly CtxReadDelegate<string> ReadString = (ctx, reader) => reader.ReadString();
    public static readonly CtxWriteDelegate<string> WriteString = (ctx, writer, value) => writer.Write(value);
    public static readonly CtxReadDelegate<int[]> ReadIntArray = SerializersEx.Array(ReadInt);
    public static readonly CtxWriteDelegate<int[]> WriteIntArray = SerializersEx.Array(WriteInt);

    public static T ReadEnum<T>(SerializationCtx ctx, UnsafeReader reader) where T : struct => (T) Enum.ToObject(typeof(T), reader.ReadLong());
    public static void WriteEnum<T>(SerializationCtx ctx, UnsafeWriter writer, T value) where T : struct => writer.Write(Convert.ToInt64(value));

    public static CtxReadDelegate<T> NullableClass<T>(CtxReadDelegate<T> read) where T : class => SerializersEx.NullableClass(read);
    public static CtxWriteDelegate<T> NullableClass<T>(CtxWriteDelegate<T> write) where T : class => SerializersEx.NullableClass(write);
    public static CtxReadDelegate<List<T>> List<T>(CtxReadDelegate<T> read) => SerializersEx.List(read);
    public static CtxWriteDelegate<List<T>> List<T>(CtxWriteDelegate<T> write) => SerializersEx.List(write);
  }
}
