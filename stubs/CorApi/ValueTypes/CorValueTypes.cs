// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ValueTypes): the primitive element types of the CLR
// debugging API, their sizes and their conversion to and from raw little-endian bytes.
using System;
using JetBrains.Debugger.CorApi.ComInterop;

namespace JetBrains.Debugger.CorApi.ValueTypes
{
  public static class CorValueTypes
  {
    /// <summary>Size in bytes of a primitive element type; 0 for a non-primitive one.</summary>
    public static int SizeOf(CorElementType type)
    {
      switch (type)
      {
        case CorElementType.ELEMENT_TYPE_BOOLEAN: case CorElementType.ELEMENT_TYPE_I1: case CorElementType.ELEMENT_TYPE_U1: return 1;
        case CorElementType.ELEMENT_TYPE_CHAR: case CorElementType.ELEMENT_TYPE_I2: case CorElementType.ELEMENT_TYPE_U2: return 2;
        case CorElementType.ELEMENT_TYPE_I4: case CorElementType.ELEMENT_TYPE_U4: case CorElementType.ELEMENT_TYPE_R4: return 4;
        case CorElementType.ELEMENT_TYPE_I8: case CorElementType.ELEMENT_TYPE_U8: case CorElementType.ELEMENT_TYPE_R8: return 8;
        case CorElementType.ELEMENT_TYPE_I: case CorElementType.ELEMENT_TYPE_U: return IntPtr.Size;
        default: return 0;
      }
    }

    public static object ToObject(CorElementType type, byte[] bytes)
    {
      switch (type)
      {
        case CorElementType.ELEMENT_TYPE_BOOLEAN: return bytes[0] != 0;
        case CorElementType.ELEMENT_TYPE_I1: return (sbyte) bytes[0];
        case CorElementType.ELEMENT_TYPE_U1: return bytes[0];
        case CorElementType.ELEMENT_TYPE_CHAR: return BitConverter.ToChar(bytes, 0);
        case CorElementType.ELEMENT_TYPE_I2: return BitConverter.ToInt16(bytes, 0);
        case CorElementType.ELEMENT_TYPE_U2: return BitConverter.ToUInt16(bytes, 0);
        case CorElementType.ELEMENT_TYPE_I4: return BitConverter.ToInt32(bytes, 0);
        case CorElementType.ELEMENT_TYPE_U4: return BitConverter.ToUInt32(bytes, 0);
        case CorElementType.ELEMENT_TYPE_R4: return BitConverter.ToSingle(bytes, 0);
        case CorElementType.ELEMENT_TYPE_I8: return BitConverter.ToInt64(bytes, 0);
        case CorElementType.ELEMENT_TYPE_U8: return BitConverter.ToUInt64(bytes, 0);
        case CorElementType.ELEMENT_TYPE_R8: return BitConverter.ToDouble(bytes, 0);
        case CorElementType.ELEMENT_TYPE_I: return IntPtr.Size == 8 ? new IntPtr(BitConverter.ToInt64(bytes, 0)) : new IntPtr(BitConverter.ToInt32(bytes, 0));
        case CorElementType.ELEMENT_TYPE_U: return IntPtr.Size == 8 ? new UIntPtr(BitConverter.ToUInt64(bytes, 0)) : new UIntPtr(BitConverter.ToUInt32(bytes, 0));
        default: throw new ArgumentException("Not a primitive element type: " + type);
      }
    }

    public static byte[] ToBytes(object value)
    {
      switch (value)
      {
        case bool b: return new[] {(byte) (b ? 1 : 0)};
        case sbyte sb: return new[] {(byte) sb};
        case byte by: return new[] {by};
        case char c: return BitConverter.GetBytes(c);
        case short s: return BitConverter.GetBytes(s);
        case ushort us: return BitConverter.GetBytes(us);
        case int i: return BitConverter.GetBytes(i);
        case uint ui: return BitConverter.GetBytes(ui);
        case float f: return BitConverter.GetBytes(f);
        case long l: return BitConverter.GetBytes(l);
        case ulong ul: return BitConverter.GetBytes(ul);
        case double d: return BitConverter.GetBytes(d);
        case IntPtr p: return IntPtr.Size == 8 ? BitConverter.GetBytes(p.ToInt64()) : BitConverter.GetBytes(p.ToInt32());
        case UIntPtr up: return IntPtr.Size == 8 ? BitConverter.GetBytes(up.ToUInt64()) : BitConverter.GetBytes(up.ToUInt32());
        default: throw new ArgumentException("Not a primitive value: " + value?.GetType());
      }
    }
  }
}
