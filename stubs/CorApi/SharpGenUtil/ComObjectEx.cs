// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.SharpGenUtil): the interface-query
// and ownership helpers over SharpGen's ComObject.
using System;
using System.IO;
using JetBrains.Debugger.CorApi.ComInterop;
using SharpGen.Runtime;
using SharpGen.Runtime.Win32;

namespace JetBrains.Debugger.CorApi.SharpGenUtil
{
  public static class ComObjectEx
  {
    /// <summary>Queries the interface; null when the object is null or does not support it.</summary>
    public static T QI<T>(this ComObject obj) where T : ComObject
    {
      if (obj == null) return null;
      if (obj is T same) return same;
      return obj.NativePointer == IntPtr.Zero ? null : obj.QueryInterfaceOrNull<T>();
    }

    /// <summary>Queries the interface and throws when it is not supported.</summary>
    public static T QIStrong<T>(this ComObject obj) where T : ComObject
    {
      return obj.QI<T>() ?? throw new InvalidCastException($"{obj?.GetType().Name ?? "null"} does not support {typeof(T).Name}");
    }

    public static bool Is<T>(this ComObject obj) where T : ComObject => obj.QI<T>() != null;

    public static bool Is<T>(this ComObject obj, out T result) where T : ComObject
    {
      result = obj.QI<T>();
      return result != null;
    }

    /// <summary>The wrapper takes over the reference held by the raw pointer it was created from.</summary>
    public static T TakeOwning<T>(this T obj) where T : ComObject => obj;

    /// <summary>Reads the stream from its current position to the end.</summary>
    public static unsafe byte[] ToByteArray(this IStream stream)
    {
      using (var result = new MemoryStream())
      {
        var buffer = new byte[4096];
        fixed (byte* pointer = buffer)
        {
          while (true)
          {
            var read = (int) stream.Read((IntPtr) pointer, (uint) buffer.Length);
            if (read <= 0) break;
            result.Write(buffer, 0, read);
          }
        }
        return result.ToArray();
      }
    }
  }
}
