// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): convenience members over
// the raw ICorDebugType calls; each asserts the HRESULT.
using JetBrains.Debugger.CorApi.Utils;
using System;
using JetBrains.Debugger.CorApi.SharpGenUtil;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugTypeEx
  {
    public static CorElementType GetElementType(this ICorDebugType type)
    {
      Native.Check(type.GetType(out CorElementType elementType), "ICorDebugType.GetType");
      return elementType;
    }

    public static ICorDebugClass GetClass(this ICorDebugType type)
    {
      Native.Check(type.GetClass(out var @class), "ICorDebugType.GetClass");
      return @class;
    }

    /// <summary>
    /// The type's parameters; with onlyObject, only a class or value type has any (an array, pointer or byref
    /// lists its element type as its parameter).
    /// </summary>
    public static ICorDebugType[] TypeParameters(this ICorDebugType type, bool onlyObject = false)
    {
      if (onlyObject)
      {
        var elementType = type.GetElementType();
        if (elementType != CorElementType.ELEMENT_TYPE_CLASS && elementType != CorElementType.ELEMENT_TYPE_VALUETYPE)
          return Array.Empty<ICorDebugType>();
      }
      Native.Check(type.EnumerateTypeParameters(out var types), "ICorDebugType.EnumerateTypeParameters");
      return CorEnumUtil.ReadAll<ICorDebugType>(types.GetCount, types.Next);
    }

    public static ICorDebugType[] TypeParametersOnlyObject(this ICorDebugType type) => type.TypeParameters(true);

    /// <summary>Peels arrays, pointers and byrefs down to the class or value type inside.</summary>
    public static ICorDebugType UnwrapType(this ICorDebugType type)
    {
      while (true)
      {
        switch (type.GetElementType())
        {
          case CorElementType.ELEMENT_TYPE_ARRAY:
          case CorElementType.ELEMENT_TYPE_SZARRAY:
          case CorElementType.ELEMENT_TYPE_PTR:
          case CorElementType.ELEMENT_TYPE_BYREF:
            Native.Check(type.GetFirstTypeParameter(out type), "ICorDebugType.GetFirstTypeParameter");
            continue;
          default:
            return type;
        }
      }
    }

    /// <summary>The instance size of the type in the debuggee, from the GC's type layout (ICorDebugProcess5).</summary>
    public static bool TryGetSizeOf(this ICorDebugType type, ICorDebugAppDomain appDomain, out ulong size)
    {
      size = 0;
      var type2 = type.QI<ICorDebugType2>();
      if (type2 == null || type2.GetTypeID(out var id) < 0) return false;
      if (appDomain.GetProcess(out var process) < 0) return false;
      var process5 = process.QI<ICorDebugProcess5>();
      if (process5 == null || process5.GetTypeLayout(id, out var layout) < 0) return false;
      size = layout.objectSize;
      return true;
    }
  }

  public static class ICLRRuntimeInfoEx
  {
    /// <summary>The runtime version, from its "v4.0.30319" version string.</summary>
    public static Version GetVersion(this ICLRRuntimeInfo info)
    {
      var text = ReadString(info.GetVersionString);
      return Version.Parse(text.TrimStart('v', 'V'));
    }

    public static JetBrains.Util.FileSystemPath GetRuntimeDirectory(this ICLRRuntimeInfo info)
    {
      return JetBrains.Util.FileSystemPath.Parse(ReadString(info.GetRuntimeDirectory));
    }

    private delegate int GetBufferFunc(IntPtr buffer, ref uint size);

    private static string ReadString(GetBufferFunc get)
    {
      uint size = 0;
      get(IntPtr.Zero, ref size);
      var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal((int) size * 2 + 2);
      try
      {
        Native.Check(get(buffer, ref size), "ICLRRuntimeInfo");
        return System.Runtime.InteropServices.Marshal.PtrToStringUni(buffer);
      }
      finally
      {
        System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
      }
    }
  }

  public static class IMetaDataTables2Ex
  {
    /// <summary>A copy of the module's metadata blob as the runtime holds it in memory.</summary>
    public static byte[] GetMetaDataStorage(this IMetaDataTables2 tables)
    {
      Native.Check(tables.GetMetaDataStorage(out var pointer, out var size), "IMetaDataTables2.GetMetaDataStorage");
      var bytes = new byte[size];
      System.Runtime.InteropServices.Marshal.Copy(pointer, bytes, 0, (int) size);
      return bytes;
    }
  }
}
