// Stand-in for the maker's protocol library (SerializersEx): readers and writers of lists, arrays and values that
// may be null, made from those of the element (a count, -1 for null; or a presence flag before the value); also
// called as extensions of the element's reader or writer (read.List().NullableClass()).
using System.Collections.Generic;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Impl
#endif
{
  public static class SerializersEx
  {
    public static CtxReadDelegate<List<T>> List<T>(this CtxReadDelegate<T> read) => (ctx, reader) =>
    {
      var count = reader.ReadInt();
      if (count < 0) return null;
      var result = new List<T>(count);
      for (var i = 0; i < count; i++)
        result.Add(read(ctx, reader));
      return result;
    };

    public static CtxWriteDelegate<List<T>> List<T>(this CtxWriteDelegate<T> write) => (ctx, writer, value) =>
    {
      writer.Write(value?.Count ?? -1);
      if (value == null) return;
      foreach (var item in value)
        write(ctx, writer, item);
    };

    public static CtxReadDelegate<T[]> Array<T>(CtxReadDelegate<T> read)
    {
      var readList = List(read);
      return (ctx, reader) => readList(ctx, reader)?.ToArray();
    }

    public static CtxWriteDelegate<T[]> Array<T>(CtxWriteDelegate<T> write)
    {
      var writeList = List(write);
      return (ctx, writer, value) => writeList(ctx, writer, value == null ? null : new List<T>(value));
    }

    public static CtxReadDelegate<T> NullableClass<T>(this CtxReadDelegate<T> read) where T : class =>
      (ctx, reader) => reader.ReadBool() ? read(ctx, reader) : null;

    public static CtxWriteDelegate<T> NullableClass<T>(this CtxWriteDelegate<T> write) where T : class => (ctx, writer, value) =>
    {
      writer.Write(value != null);
      if (value != null) write(ctx, writer, value);
    };

    public static CtxReadDelegate<T?> NullableStruct<T>(this CtxReadDelegate<T> read) where T : struct =>
      (ctx, reader) => reader.ReadBool() ? read(ctx, reader) : (T?) null;

    public static CtxWriteDelegate<T?> NullableStruct<T>(this CtxWriteDelegate<T> write) where T : struct => (ctx, writer, value) =>
    {
      writer.Write(value.HasValue);
      if (value.HasValue) write(ctx, writer, value.Value);
    };
  }
}
