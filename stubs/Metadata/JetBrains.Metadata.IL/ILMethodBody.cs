// Stand-in for the maker's metadata library (JetBrains.Metadata.IL.ILMethodBody): decodes one IL instruction from raw
// code bytes; token operands stay MetadataTokens (nothing resolves them here).
using System.IO;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;

namespace JetBrains.Metadata.IL
{
  public static class ILMethodBody
  {
    public static Instruction DecodeInstruction(IMetadataAssemblyInternals resolver, BinaryReader reader)
    {
      var offset = (int) reader.BaseStream.Position;
      int value = reader.ReadByte();
      if (value == 0xFE) value = 0xFE00 | reader.ReadByte();
      var code = new Opcode((OpcodeValue) value);
      object operand;
      switch (code.EmitOperandType)
      {
        case System.Reflection.Emit.OperandType.InlineNone: operand = null; break;
        case System.Reflection.Emit.OperandType.ShortInlineBrTarget: operand = reader.ReadSByte() + (int) reader.BaseStream.Position; break;
        case System.Reflection.Emit.OperandType.InlineBrTarget: operand = reader.ReadInt32() + (int) reader.BaseStream.Position; break;
        case System.Reflection.Emit.OperandType.ShortInlineI: operand = code.Value == OpcodeValue.Ldc_I4_S ? (object) (int) reader.ReadSByte() : reader.ReadByte(); break;
        case System.Reflection.Emit.OperandType.ShortInlineVar: operand = (int) reader.ReadByte(); break;
        case System.Reflection.Emit.OperandType.InlineVar: operand = (int) reader.ReadUInt16(); break;
        case System.Reflection.Emit.OperandType.InlineI8: operand = reader.ReadInt64(); break;
        case System.Reflection.Emit.OperandType.ShortInlineR: operand = reader.ReadSingle(); break;
        case System.Reflection.Emit.OperandType.InlineR: operand = reader.ReadDouble(); break;
        case System.Reflection.Emit.OperandType.InlineSwitch:
        {
          var count = reader.ReadInt32();
          var targets = new int[count];
          for (var i = 0; i < count; i++) targets[i] = reader.ReadInt32();
          var end = (int) reader.BaseStream.Position;
          for (var i = 0; i < count; i++) targets[i] += end;
          operand = targets;
          break;
        }
        case System.Reflection.Emit.OperandType.InlineMethod:
        case System.Reflection.Emit.OperandType.InlineField:
        case System.Reflection.Emit.OperandType.InlineType:
        case System.Reflection.Emit.OperandType.InlineTok:
        case System.Reflection.Emit.OperandType.InlineSig:
        case System.Reflection.Emit.OperandType.InlineString:
          operand = new MetadataToken(reader.ReadUInt32());
          break;
        default: operand = reader.ReadInt32(); break;
      }
      return new Instruction(0, offset, code, operand);
    }
  }
}
