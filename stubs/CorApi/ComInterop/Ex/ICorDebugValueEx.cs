// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): convenience members over
// the raw ICorDebugValue family calls (element type, exact type, references, boxes, primitives, arrays);
// each asserts the HRESULT.
using JetBrains.Debugger.CorApi.Utils;
using System;
using System.Linq;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Debugger.CorApi.ValueTypes;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugValueEx
  {
    public static CorElementType Type(this ICorDebugValue value)
    {
      Native.Check(value.GetType(out CorElementType type), "ICorDebugValue.GetType");
      return type;
    }

    public static ulong GetAddress(this ICorDebugValue value)
    {
      Native.Check(value.GetAddress(out var address), "ICorDebugValue.GetAddress");
      return address;
    }

    public static int GetExactTypeSafe(this ICorDebugValue value, out ICorDebugType type)
    {
      var value2 = value.QI<ICorDebugValue2>();
      if (value2 == null)
      {
        type = null;
        return unchecked((int) 0x80004002); // E_NOINTERFACE
      }
      return value2.GetExactType(out type);
    }

    public static ICorDebugType GetExactType(this ICorDebugValue value)
    {
      Native.Check(value.GetExactTypeSafe(out var type), "ICorDebugValue2.GetExactType");
      return type;
    }

    public static bool IsNull(this ICorDebugReferenceValue value)
    {
      Native.Check(value.IsNull(out bool isNull), "ICorDebugReferenceValue.IsNull");
      return isNull;
    }

    public static ICorDebugValue Dereference(this ICorDebugReferenceValue value)
    {
      Native.Check(value.Dereference(out var result), "ICorDebugReferenceValue.Dereference");
      return result;
    }

    /// <summary>Follows non-null references and opens boxes down to the value itself.</summary>
    public static ICorDebugValue Unwrap(this ICorDebugValue value)
    {
      while (true)
      {
        if (value.QI<ICorDebugReferenceValue>() is { } reference)
        {
          if (reference.IsNull()) return value;
          value = reference.Dereference();
          continue;
        }
        if (value.QI<ICorDebugBoxValue>() is { } box)
        {
          Native.Check(box.GetObject(out var unboxed), "ICorDebugBoxValue.GetObject");
          return unboxed;
        }
        return value;
      }
    }

    /// <summary>The value a byref points to; any other value as it is.</summary>
    public static ICorDebugValue TryDereferenceByRef(this ICorDebugValue value)
    {
      if (value.Type() == CorElementType.ELEMENT_TYPE_BYREF && value.QI<ICorDebugReferenceValue>() is { } reference)
        return reference.Dereference();
      return value;
    }

    /// <summary>Points a byref (or other reference) value at the given address.</summary>
    public static void SetByRefTo(this ICorDebugValue value, ulong address, ICorDebugProcess process)
    {
      Native.Check(value.QIStrong<ICorDebugReferenceValue>().SetValue(address), "ICorDebugReferenceValue.SetValue");
    }

    /// <summary>
    /// Copies the source into the destination: a reference takes the source's address, a primitive or struct
    /// takes its bytes (a boxed source is opened first when canBeUnbox is set).
    /// </summary>
    public static unsafe void CopyTo(this ICorDebugValue source, ICorDebugValue dest, bool canBeUnbox)
    {
      if (dest.QI<ICorDebugReferenceValue>() is { } destReference)
      {
        var sourceReference = source.QIStrong<ICorDebugReferenceValue>();
        Native.Check(sourceReference.GetValue(out var address), "ICorDebugReferenceValue.GetValue");
        Native.Check(destReference.SetValue(address), "ICorDebugReferenceValue.SetValue");
        return;
      }

      var destGeneric = dest.QIStrong<ICorDebugGenericValue>();
      var sourceGeneric = (canBeUnbox ? source.Unwrap() : source).QIStrong<ICorDebugGenericValue>();
      Native.Check(sourceGeneric.GetSize(out var size), "ICorDebugValue.GetSize");
      var bytes = new byte[size];
      fixed (byte* pointer = bytes)
      {
        Native.Check(sourceGeneric.GetValue((IntPtr) pointer), "ICorDebugGenericValue.GetValue");
        Native.Check(destGeneric.SetValue((IntPtr) pointer), "ICorDebugGenericValue.SetValue");
      }
    }

    /// <summary>The primitive held by the value, as the .NET type of its element type.</summary>
    public static unsafe ValueType GetValue(this ICorDebugGenericValue value)
    {
      var bytes = value.GetBytes();
      return (ValueType) CorValueTypes.ToObject(value.Type(), bytes);
    }

    public static unsafe void SetValue(this ICorDebugGenericValue value, object primitive)
    {
      var bytes = CorValueTypes.ToBytes(primitive);
      fixed (byte* pointer = bytes)
        Native.Check(value.SetValue((IntPtr) pointer), "ICorDebugGenericValue.SetValue");
    }

    public static bool IsZeros(this ICorDebugGenericValue value) => value.GetBytes().All(b => b == 0);

    public static unsafe void FillZeros(this ICorDebugGenericValue value)
    {
      Native.Check(value.GetSize(out var size), "ICorDebugValue.GetSize");
      var bytes = new byte[size];
      fixed (byte* pointer = bytes)
        Native.Check(value.SetValue((IntPtr) pointer), "ICorDebugGenericValue.SetValue");
    }

    /// <summary>Fills the value with the debuggee bytes at the address; answers the HRESULT.</summary>
    public static unsafe int ReadFromMemory(this ICorDebugGenericValue value, ICorDebugProcess process, long address)
    {
      var hr = value.GetSize(out var size);
      if (hr < 0) return hr;
      var bytes = new byte[size];
      fixed (byte* pointer = bytes)
      {
        hr = process.ReadMemory((ulong) address, (int) size, (IntPtr) pointer, out _);
        return hr < 0 ? hr : value.SetValue((IntPtr) pointer);
      }
    }

    /// <summary>A strong handle that keeps the referenced heap object alive; null for a value not on the heap.</summary>
    public static ICorDebugHandleValue GetHandle(this ICorDebugValue value)
    {
      var target = value.QI<ICorDebugReferenceValue>() is { } reference && !reference.IsNull() ? reference.Dereference() : value;
      var heapValue = target.QI<ICorDebugHeapValue2>();
      if (heapValue == null) return null;
      return heapValue.CreateHandle(CorDebugHandleType.HANDLE_STRONG, out var handle) < 0 ? null : handle;
    }

    public static ICorDebugValue GetElement(this ICorDebugArrayValue array, int[] indices)
    {
      Native.Check(array.GetElement((uint) indices.Length, indices, out var element), "ICorDebugArrayValue.GetElement");
      return element;
    }

    public static ICorDebugType[] GetCachedInterfaceTypes(this ICorDebugComObjectValue value)
    {
      Native.Check(value.GetCachedInterfaceTypes(false, out var types), "ICorDebugComObjectValue.GetCachedInterfaceTypes");
      return CorEnumUtil.ReadAll<ICorDebugType>(types.GetCount, types.Next);
    }

    private static unsafe byte[] GetBytes(this ICorDebugGenericValue value)
    {
      Native.Check(value.GetSize(out var size), "ICorDebugValue.GetSize");
      var bytes = new byte[size];
      fixed (byte* pointer = bytes)
        Native.Check(value.GetValue((IntPtr) pointer), "ICorDebugGenericValue.GetValue");
      return bytes;
    }
  }
}
