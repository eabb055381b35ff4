// Stand-in for the maker's metadata library (JetBrains.Metadata.IL.OperandType): the kinds of IL operands by what
// they hold: a number (SByte, Byte, Int, Int64, Single, Double, Bool), a branch target (X), a string (T), switch
// targets, a type (DataType), a field, a calli signature (T1), a method (Token), any member (Any), or none.
namespace JetBrains.Metadata.IL
{
  public enum OperandType
  {
    None,
    SByte,
    Byte,
    Int,
    Int64,
    Single,
    Double,
    Bool,
    X,
    T,
    Switch,
    DataType,
    Field,
    T1,
    Token,
    Any
  }

  internal static class OperandTypes
  {
    public static OperandType FromEmit(System.Reflection.Emit.OperandType operandType, OpcodeValue opcode)
    {
      switch (operandType)
      {
        case System.Reflection.Emit.OperandType.InlineNone: return OperandType.None;
        case System.Reflection.Emit.OperandType.ShortInlineBrTarget:
        case System.Reflection.Emit.OperandType.InlineBrTarget: return OperandType.X;
        case System.Reflection.Emit.OperandType.ShortInlineI: return opcode == OpcodeValue.Ldc_I4_S ? OperandType.SByte : OperandType.Byte;
        case System.Reflection.Emit.OperandType.ShortInlineVar: return OperandType.Byte;
        case System.Reflection.Emit.OperandType.InlineVar:
        case System.Reflection.Emit.OperandType.InlineI: return OperandType.Int;
        case System.Reflection.Emit.OperandType.InlineI8: return OperandType.Int64;
        case System.Reflection.Emit.OperandType.ShortInlineR: return OperandType.Single;
        case System.Reflection.Emit.OperandType.InlineR: return OperandType.Double;
        case System.Reflection.Emit.OperandType.InlineString: return OperandType.T;
        case System.Reflection.Emit.OperandType.InlineSwitch: return OperandType.Switch;
        case System.Reflection.Emit.OperandType.InlineType: return OperandType.DataType;
        case System.Reflection.Emit.OperandType.InlineField: return OperandType.Field;
        case System.Reflection.Emit.OperandType.InlineSig: return OperandType.T1;
        case System.Reflection.Emit.OperandType.InlineMethod: return OperandType.Token;
        default: return OperandType.Any;
      }
    }
  }
}
