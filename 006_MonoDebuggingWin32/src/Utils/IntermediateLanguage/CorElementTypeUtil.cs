/*
 * Maps a .NET Type to the runtime debugging API's element type for the primitives, string and the
 * native-sized integers; every other type maps to ELEMENT_TYPE_END.
 */
using System;
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32.Utils.IntermediateLanguage
{
  public static class CorElementTypeUtil
  {
    /// <summary>The element type of a primitive .NET type; ELEMENT_TYPE_END for any other type.</summary>
    public static CorElementType ToCorElementType(this Type type)
    {
      // GetTypeCode gives an enum its underlying type's code, so an enum over int maps to
      // ELEMENT_TYPE_I4; a null type gives TypeCode.Empty and ends as ELEMENT_TYPE_END.
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.Boolean: return CorElementType.ELEMENT_TYPE_BOOLEAN;
        case TypeCode.Char: return CorElementType.ELEMENT_TYPE_CHAR;
        case TypeCode.SByte: return CorElementType.ELEMENT_TYPE_I1;
        case TypeCode.Byte: return CorElementType.ELEMENT_TYPE_U1;
        case TypeCode.Int16: return CorElementType.ELEMENT_TYPE_I2;
        case TypeCode.UInt16: return CorElementType.ELEMENT_TYPE_U2;
        case TypeCode.Int32: return CorElementType.ELEMENT_TYPE_I4;
        case TypeCode.UInt32: return CorElementType.ELEMENT_TYPE_U4;
        case TypeCode.Int64: return CorElementType.ELEMENT_TYPE_I8;
        case TypeCode.UInt64: return CorElementType.ELEMENT_TYPE_U8;
        case TypeCode.Single: return CorElementType.ELEMENT_TYPE_R4;
        case TypeCode.Double: return CorElementType.ELEMENT_TYPE_R8;
        case TypeCode.String: return CorElementType.ELEMENT_TYPE_STRING;
      }
      // IntPtr and UIntPtr have TypeCode.Object, so they are matched by identity after the switch;
      // Decimal and DateTime have codes but no case here, so they end as ELEMENT_TYPE_END.
      if (type == typeof(IntPtr)) return CorElementType.ELEMENT_TYPE_I;
      if (type == typeof(UIntPtr)) return CorElementType.ELEMENT_TYPE_U;
      return CorElementType.ELEMENT_TYPE_END;
    }
  }
}
