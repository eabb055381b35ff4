// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.ElementType): the ECMA-335 element types
// with the conversions between them, opcodes and runtime types that the IL interpreter uses.
using System;
using System.Reflection.Emit;
using JetBrains.Metadata.IL;

namespace JetBrains.Metadata.Reader.API
{
  /// <summary>
  /// ECMA-335 also defines the element types CModReqd (0x1F), CModOpt (0x20), Internal (0x21),
  /// Modifier (0x40), Sentinel (0x41) and Pinned (0x45). This stub's enum names none of them, so a
  /// byte with one of those values has no named member here.
  /// </summary>
  public enum ElementType : byte
  {
    End = 0x00,
    Void = 0x01,
    Boolean = 0x02,
    Char = 0x03,
    I1 = 0x04,
    U1 = 0x05,
    I2 = 0x06,
    U2 = 0x07,
    I4 = 0x08,
    U4 = 0x09,
    I8 = 0x0A,
    U8 = 0x0B,
    R4 = 0x0C,
    R8 = 0x0D,
    String = 0x0E,
    Ptr = 0x0F,
    ByRef = 0x10,
    ValueType = 0x11,
    Class = 0x12,
    Var = 0x13,
    Array = 0x14,
    GenericInst = 0x15,
    TypedByRef = 0x16,
    I = 0x18,
    U = 0x19,
    FnPtr = 0x1B,
    Object = 0x1C,
    SzArray = 0x1D,
    MVar = 0x1E,
    CLASS = Class,
    VALUETYPE = ValueType,
    ET_BOOLEAN = Boolean,
    ET_CHAR = Char,
    ET_I1 = I1,
    ET_U1 = U1,
    ET_I2 = I2,
    ET_U2 = U2,
    ET_I4 = I4,
    ET_U4 = U4,
    ET_I8 = I8,
    ET_U8 = U8,
    ET_R4 = R4,
    ET_R8 = R8,
    ET_I = I,
    ET_U = U,
  }

  public static class ElementTypeEx
  {
    public static bool IsIntegral(this ElementType type)
    {
      switch (type)
      {
        case ElementType.Boolean: case ElementType.Char:
        case ElementType.I1: case ElementType.U1: case ElementType.I2: case ElementType.U2:
        case ElementType.I4: case ElementType.U4: case ElementType.I8: case ElementType.U8:
        case ElementType.I: case ElementType.U:
          return true;
        default:
          return false;
      }
    }

    /// <summary>Size in bytes; native ints count as the process's pointer size.</summary>
    public static int Size(this ElementType type)
    {
      switch (type)
      {
        case ElementType.Boolean: case ElementType.I1: case ElementType.U1: return 1;
        case ElementType.Char: case ElementType.I2: case ElementType.U2: return 2;
        case ElementType.I4: case ElementType.U4: case ElementType.R4: return 4;
        case ElementType.I8: case ElementType.U8: case ElementType.R8: return 8;
        default: return IntPtr.Size;
      }
    }

    /// <summary>Native ints become I4/U4 or I8/U8 by the target's bitness.</summary>
    public static ElementType ResolveNativeInt(this ElementType type, bool is64Bit)
    {
      if (type == ElementType.I) return is64Bit ? ElementType.I8 : ElementType.I4;
      if (type == ElementType.U) return is64Bit ? ElementType.U8 : ElementType.U4;
      return type;
    }

    /// <summary>
    /// The type of a binary arithmetic result on the evaluation stack: small integers widen to I4 (U4 when
    /// unsigned arithmetic is asked for), other types keep their own.
    /// </summary>
    public static ElementType GetArithmeticOperationResultType(this ElementType type, bool signed)
    {
      switch (type)
      {
        case ElementType.Boolean: case ElementType.Char:
        case ElementType.I1: case ElementType.U1: case ElementType.I2: case ElementType.U2:
        case ElementType.I4: case ElementType.U4:
          return signed ? ElementType.I4 : ElementType.U4;
        case ElementType.I8: case ElementType.U8:
          return signed ? ElementType.I8 : ElementType.U8;
        case ElementType.I: case ElementType.U:
          return signed ? ElementType.I : ElementType.U;
        default:
          return type;
      }
    }

    public static ElementType ToElementType(this Type type)
    {
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.Boolean: return ElementType.Boolean;
        case TypeCode.Char: return ElementType.Char;
        case TypeCode.SByte: return ElementType.I1;
        case TypeCode.Byte: return ElementType.U1;
        case TypeCode.Int16: return ElementType.I2;
        case TypeCode.UInt16: return ElementType.U2;
        case TypeCode.Int32: return ElementType.I4;
        case TypeCode.UInt32: return ElementType.U4;
        case TypeCode.Int64: return ElementType.I8;
        case TypeCode.UInt64: return ElementType.U8;
        case TypeCode.Single: return ElementType.R4;
        case TypeCode.Double: return ElementType.R8;
        case TypeCode.String: return ElementType.String;
      }
      if (type == typeof(IntPtr)) return ElementType.I;
      if (type == typeof(UIntPtr)) return ElementType.U;
      if (type == typeof(object)) return ElementType.Object;
      if (type == typeof(void)) return ElementType.Void;
      return ElementType.End;
    }

    /// <summary>The element type an ldelem/stelem/ldind/stind/conv opcode works with.</summary>
    public static ElementType ToConversionElementType(this OpcodeValue opcode)
    {
      var name = opcode.ToString();
      var suffix = name.Substring(name.LastIndexOf('_') + 1);
      if (suffix == "Un")
      {
        var trimmed = name.Substring(0, name.Length - 3);
        suffix = trimmed.Substring(trimmed.LastIndexOf('_') + 1);
      }
      switch (suffix)
      {
        case "I1": return ElementType.I1;
        case "U1": return ElementType.U1;
        case "I2": return ElementType.I2;
        case "U2": return ElementType.U2;
        case "I4": return ElementType.I4;
        case "U4": return ElementType.U4;
        case "I8": return ElementType.I8;
        case "U8": return ElementType.U8;
        case "R4": return ElementType.R4;
        case "R8": return ElementType.R8;
        case "R": return ElementType.R8;
        case "I": return ElementType.I;
        case "U": return ElementType.U;
        case "Ref": return ElementType.Object;
        default: throw new ArgumentOutOfRangeException(nameof(opcode), opcode, "Not a conversion opcode");
      }
    }

    /// <summary>conv.i/conv.u and their checked forms become the 4- or 8-byte forms by the target's bitness.</summary>
    public static Opcode ResolveNativeInt(this Opcode opcode, bool is64Bit)
    {
      switch (opcode.Value)
      {
        case OpcodeValue.Conv_I: return is64Bit ? OpcodeValue.Conv_I8 : OpcodeValue.Conv_I4;
        case OpcodeValue.Conv_U: return is64Bit ? OpcodeValue.Conv_U8 : OpcodeValue.Conv_U4;
        case OpcodeValue.Conv_Ovf_I: return is64Bit ? OpcodeValue.Conv_Ovf_I8 : OpcodeValue.Conv_Ovf_I4;
        case OpcodeValue.Conv_Ovf_U: return is64Bit ? OpcodeValue.Conv_Ovf_U8 : OpcodeValue.Conv_Ovf_U4;
        case OpcodeValue.Conv_Ovf_I_Un: return is64Bit ? OpcodeValue.Conv_Ovf_I8_Un : OpcodeValue.Conv_Ovf_I4_Un;
        case OpcodeValue.Conv_Ovf_U_Un: return is64Bit ? OpcodeValue.Conv_Ovf_U8_Un : OpcodeValue.Conv_Ovf_U4_Un;
        default: return opcode;
      }
    }

    private static readonly System.Collections.Generic.Dictionary<ushort, OpCode> ourEmitOpcodes =
      System.Linq.Enumerable.ToDictionary(System.Linq.Enumerable.Select(typeof(OpCodes).GetFields(), x => (OpCode) x.GetValue(null)), x => unchecked((ushort) x.Value));

    public static OpCode ToEmitOpcode(this Opcode opcode) =>
      ourEmitOpcodes.TryGetValue((ushort) opcode.Value, out var code) ? code : throw new ArgumentOutOfRangeException(nameof(opcode), opcode.Value, "No such opcode");
  }
}
