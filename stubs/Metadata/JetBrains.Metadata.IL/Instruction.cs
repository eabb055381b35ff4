// Stand-in for the maker's metadata library (JetBrains.Metadata.IL): the IL opcodes and decoded instructions of a
// method body; operands are resolved to metadata entities by the reader of the body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using JetBrains.Metadata.Reader.API;

namespace JetBrains.Metadata.IL
{
  public enum OpcodeValue : ushort
  {
    Nop = 0x0000,
    Break = 0x0001,
    Ldarg_0 = 0x0002,
    Ldarg_1 = 0x0003,
    Ldarg_2 = 0x0004,
    Ldarg_3 = 0x0005,
    Ldloc_0 = 0x0006,
    Ldloc_1 = 0x0007,
    Ldloc_2 = 0x0008,
    Ldloc_3 = 0x0009,
    Stloc_0 = 0x000A,
    Stloc_1 = 0x000B,
    Stloc_2 = 0x000C,
    Stloc_3 = 0x000D,
    Ldarg_S = 0x000E,
    Ldarga_S = 0x000F,
    Starg_S = 0x0010,
    Ldloc_S = 0x0011,
    Ldloca_S = 0x0012,
    Stloc_S = 0x0013,
    Ldnull = 0x0014,
    Ldc_I4_M1 = 0x0015,
    Ldc_I4_0 = 0x0016,
    Ldc_I4_1 = 0x0017,
    Ldc_I4_2 = 0x0018,
    Ldc_I4_3 = 0x0019,
    Ldc_I4_4 = 0x001A,
    Ldc_I4_5 = 0x001B,
    Ldc_I4_6 = 0x001C,
    Ldc_I4_7 = 0x001D,
    Ldc_I4_8 = 0x001E,
    Ldc_I4_S = 0x001F,
    Ldc_I4 = 0x0020,
    Ldc_I8 = 0x0021,
    Ldc_R4 = 0x0022,
    Ldc_R8 = 0x0023,
    Dup = 0x0025,
    Pop = 0x0026,
    Jmp = 0x0027,
    Call = 0x0028,
    Calli = 0x0029,
    Ret = 0x002A,
    Br_S = 0x002B,
    Brfalse_S = 0x002C,
    Brtrue_S = 0x002D,
    Beq_S = 0x002E,
    Bge_S = 0x002F,
    Bgt_S = 0x0030,
    Ble_S = 0x0031,
    Blt_S = 0x0032,
    Bne_Un_S = 0x0033,
    Bge_Un_S = 0x0034,
    Bgt_Un_S = 0x0035,
    Ble_Un_S = 0x0036,
    Blt_Un_S = 0x0037,
    Br = 0x0038,
    Brfalse = 0x0039,
    Brtrue = 0x003A,
    Beq = 0x003B,
    Bge = 0x003C,
    Bgt = 0x003D,
    Ble = 0x003E,
    Blt = 0x003F,
    Bne_Un = 0x0040,
    Bge_Un = 0x0041,
    Bgt_Un = 0x0042,
    Ble_Un = 0x0043,
    Blt_Un = 0x0044,
    Switch = 0x0045,
    Ldind_I1 = 0x0046,
    Ldind_U1 = 0x0047,
    Ldind_I2 = 0x0048,
    Ldind_U2 = 0x0049,
    Ldind_I4 = 0x004A,
    Ldind_U4 = 0x004B,
    Ldind_I8 = 0x004C,
    Ldind_I = 0x004D,
    Ldind_R4 = 0x004E,
    Ldind_R8 = 0x004F,
    Ldind_Ref = 0x0050,
    Stind_Ref = 0x0051,
    Stind_I1 = 0x0052,
    Stind_I2 = 0x0053,
    Stind_I4 = 0x0054,
    Stind_I8 = 0x0055,
    Stind_R4 = 0x0056,
    Stind_R8 = 0x0057,
    Add = 0x0058,
    Sub = 0x0059,
    Mul = 0x005A,
    Div = 0x005B,
    Div_Un = 0x005C,
    Rem = 0x005D,
    Rem_Un = 0x005E,
    And = 0x005F,
    Or = 0x0060,
    Xor = 0x0061,
    Shl = 0x0062,
    Shr = 0x0063,
    Shr_Un = 0x0064,
    Neg = 0x0065,
    Not = 0x0066,
    Conv_I1 = 0x0067,
    Conv_I2 = 0x0068,
    Conv_I4 = 0x0069,
    Conv_I8 = 0x006A,
    Conv_R4 = 0x006B,
    Conv_R8 = 0x006C,
    Conv_U4 = 0x006D,
    Conv_U8 = 0x006E,
    Callvirt = 0x006F,
    Cpobj = 0x0070,
    Ldobj = 0x0071,
    Ldstr = 0x0072,
    Newobj = 0x0073,
    Castclass = 0x0074,
    Isinst = 0x0075,
    Conv_R_Un = 0x0076,
    Unbox = 0x0079,
    Throw = 0x007A,
    Ldfld = 0x007B,
    Ldflda = 0x007C,
    Stfld = 0x007D,
    Ldsfld = 0x007E,
    Ldsflda = 0x007F,
    Stsfld = 0x0080,
    Stobj = 0x0081,
    Conv_Ovf_I1_Un = 0x0082,
    Conv_Ovf_I2_Un = 0x0083,
    Conv_Ovf_I4_Un = 0x0084,
    Conv_Ovf_I8_Un = 0x0085,
    Conv_Ovf_U1_Un = 0x0086,
    Conv_Ovf_U2_Un = 0x0087,
    Conv_Ovf_U4_Un = 0x0088,
    Conv_Ovf_U8_Un = 0x0089,
    Conv_Ovf_I_Un = 0x008A,
    Conv_Ovf_U_Un = 0x008B,
    Box = 0x008C,
    Newarr = 0x008D,
    Ldlen = 0x008E,
    Ldelema = 0x008F,
    Ldelem_I1 = 0x0090,
    Ldelem_U1 = 0x0091,
    Ldelem_I2 = 0x0092,
    Ldelem_U2 = 0x0093,
    Ldelem_I4 = 0x0094,
    Ldelem_U4 = 0x0095,
    Ldelem_I8 = 0x0096,
    Ldelem_I = 0x0097,
    Ldelem_R4 = 0x0098,
    Ldelem_R8 = 0x0099,
    Ldelem_Ref = 0x009A,
    Stelem_I = 0x009B,
    Stelem_I1 = 0x009C,
    Stelem_I2 = 0x009D,
    Stelem_I4 = 0x009E,
    Stelem_I8 = 0x009F,
    Stelem_R4 = 0x00A0,
    Stelem_R8 = 0x00A1,
    Stelem_Ref = 0x00A2,
    Ldelem = 0x00A3,
    Stelem = 0x00A4,
    Unbox_Any = 0x00A5,
    Conv_Ovf_I1 = 0x00B3,
    Conv_Ovf_U1 = 0x00B4,
    Conv_Ovf_I2 = 0x00B5,
    Conv_Ovf_U2 = 0x00B6,
    Conv_Ovf_I4 = 0x00B7,
    Conv_Ovf_U4 = 0x00B8,
    Conv_Ovf_I8 = 0x00B9,
    Conv_Ovf_U8 = 0x00BA,
    Refanyval = 0x00C2,
    Ckfinite = 0x00C3,
    Mkrefany = 0x00C6,
    Ldtoken = 0x00D0,
    Conv_U2 = 0x00D1,
    Conv_U1 = 0x00D2,
    Conv_I = 0x00D3,
    Conv_Ovf_I = 0x00D4,
    Conv_Ovf_U = 0x00D5,
    Add_Ovf = 0x00D6,
    Add_Ovf_Un = 0x00D7,
    Mul_Ovf = 0x00D8,
    Mul_Ovf_Un = 0x00D9,
    Sub_Ovf = 0x00DA,
    Sub_Ovf_Un = 0x00DB,
    Endfinally = 0x00DC,
    Leave = 0x00DD,
    Leave_S = 0x00DE,
    Stind_I = 0x00DF,
    Conv_U = 0x00E0,
    Prefix7 = 0x00F8,
    Prefix6 = 0x00F9,
    Prefix5 = 0x00FA,
    Prefix4 = 0x00FB,
    Prefix3 = 0x00FC,
    Prefix2 = 0x00FD,
    Prefix1 = 0x00FE,
    Prefixref = 0x00FF,
    Arglist = 0xFE00,
    Ceq = 0xFE01,
    Cgt = 0xFE02,
    Cgt_Un = 0xFE03,
    Clt = 0xFE04,
    Clt_Un = 0xFE05,
    Ldftn = 0xFE06,
    Ldvirtftn = 0xFE07,
    Ldarg = 0xFE09,
    Ldarga = 0xFE0A,
    Starg = 0xFE0B,
    Ldloc = 0xFE0C,
    Ldloca = 0xFE0D,
    Stloc = 0xFE0E,
    Localloc = 0xFE0F,
    Endfilter = 0xFE11,
    Unaligned = 0xFE12,
    Volatile = 0xFE13,
    Tailcall = 0xFE14,
    Initobj = 0xFE15,
    Constrained = 0xFE16,
    Cpblk = 0xFE17,
    Initblk = 0xFE18,
    Rethrow = 0xFE1A,
    Sizeof = 0xFE1C,
    Refanytype = 0xFE1D,
    Readonly = 0xFE1E,
    No = 0xFE19,
    CallVirt = Callvirt,
  }

  public struct Opcode : IEquatable<Opcode>
  {
    private static readonly Dictionary<ushort, OpCode> ourOpCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
      .Select(x => (OpCode) x.GetValue(null)).ToDictionary(x => unchecked((ushort) x.Value));

    public Opcode(OpcodeValue value)
    {
      Value = value;
    }

    public OpcodeValue Value { get; }

    public string Name => ourOpCodes.TryGetValue((ushort) Value, out var code) ? code.Name : Value == OpcodeValue.No ? "no." : Value.ToString();

    /// <summary>The operand kind as the runtime's opcode table names it.</summary>
    internal System.Reflection.Emit.OperandType EmitOperandType =>
      ourOpCodes.TryGetValue((ushort) Value, out var code) ? code.OperandType : System.Reflection.Emit.OperandType.ShortInlineI;

    public OperandType OperandType => OperandTypes.FromEmit(EmitOperandType, Value);

    public int Size => (ushort) Value > 0xFF ? 2 : 1;

    public bool Equals(Opcode other) => Value == other.Value;
    public override bool Equals(object obj) => obj is Opcode other && Equals(other);
    public override int GetHashCode() => (int) Value;
    public override string ToString() => Name;
    public static implicit operator Opcode(OpcodeValue value) => new Opcode(value);
  }

  /// <summary>The named opcodes the debugger uses, named as the instruction is spelled (ldc.i4.s gives Ldc_i4_s).</summary>
  public static class Opcodes
  {
    public static readonly Opcode Ldarg_0 = new Opcode(OpcodeValue.Ldarg_0);
    public static readonly Opcode Ldarg_1 = new Opcode(OpcodeValue.Ldarg_1);
    public static readonly Opcode Ldarg_2 = new Opcode(OpcodeValue.Ldarg_2);
    public static readonly Opcode Ldarg_3 = new Opcode(OpcodeValue.Ldarg_3);
    public static readonly Opcode Ldloc_0 = new Opcode(OpcodeValue.Ldloc_0);
    public static readonly Opcode Ldloc_1 = new Opcode(OpcodeValue.Ldloc_1);
    public static readonly Opcode Ldloc_2 = new Opcode(OpcodeValue.Ldloc_2);
    public static readonly Opcode Ldloc_3 = new Opcode(OpcodeValue.Ldloc_3);
    public static readonly Opcode Stloc_0 = new Opcode(OpcodeValue.Stloc_0);
    public static readonly Opcode Stloc_1 = new Opcode(OpcodeValue.Stloc_1);
    public static readonly Opcode Stloc_2 = new Opcode(OpcodeValue.Stloc_2);
    public static readonly Opcode Stloc_3 = new Opcode(OpcodeValue.Stloc_3);
    public static readonly Opcode Ldarg_s = new Opcode(OpcodeValue.Ldarg_S);
    public static readonly Opcode Ldarga_s = new Opcode(OpcodeValue.Ldarga_S);
    public static readonly Opcode Ldloc_s = new Opcode(OpcodeValue.Ldloc_S);
    public static readonly Opcode Ldloca_s = new Opcode(OpcodeValue.Ldloca_S);
    public static readonly Opcode Stloc_s = new Opcode(OpcodeValue.Stloc_S);
    public static readonly Opcode Ldc_i4_m1 = new Opcode(OpcodeValue.Ldc_I4_M1);
    public static readonly Opcode Ldc_i4_0 = new Opcode(OpcodeValue.Ldc_I4_0);
    public static readonly Opcode Ldc_i4_1 = new Opcode(OpcodeValue.Ldc_I4_1);
    public static readonly Opcode Ldc_i4_2 = new Opcode(OpcodeValue.Ldc_I4_2);
    public static readonly Opcode Ldc_i4_3 = new Opcode(OpcodeValue.Ldc_I4_3);
    public static readonly Opcode Ldc_i4_4 = new Opcode(OpcodeValue.Ldc_I4_4);
    public static readonly Opcode Ldc_i4_5 = new Opcode(OpcodeValue.Ldc_I4_5);
    public static readonly Opcode Ldc_i4_6 = new Opcode(OpcodeValue.Ldc_I4_6);
    public static readonly Opcode Ldc_i4_7 = new Opcode(OpcodeValue.Ldc_I4_7);
    public static readonly Opcode Ldc_i4_8 = new Opcode(OpcodeValue.Ldc_I4_8);
    public static readonly Opcode Ldc_i4_s = new Opcode(OpcodeValue.Ldc_I4_S);
    public static readonly Opcode Ldc_i4 = new Opcode(OpcodeValue.Ldc_I4);
    public static readonly Opcode Ldc_r4 = new Opcode(OpcodeValue.Ldc_R4);
    public static readonly Opcode Ldc_r8 = new Opcode(OpcodeValue.Ldc_R8);
    public static readonly Opcode Conv_i1 = new Opcode(OpcodeValue.Conv_I1);
    public static readonly Opcode Conv_i2 = new Opcode(OpcodeValue.Conv_I2);
    public static readonly Opcode Conv_i4 = new Opcode(OpcodeValue.Conv_I4);
    public static readonly Opcode Conv_i8 = new Opcode(OpcodeValue.Conv_I8);
    public static readonly Opcode Conv_r4 = new Opcode(OpcodeValue.Conv_R4);
    public static readonly Opcode Conv_r8 = new Opcode(OpcodeValue.Conv_R8);
    public static readonly Opcode Conv_u4 = new Opcode(OpcodeValue.Conv_U4);
    public static readonly Opcode Conv_u8 = new Opcode(OpcodeValue.Conv_U8);
    public static readonly Opcode Ldstr = new Opcode(OpcodeValue.Ldstr);
    public static readonly Opcode Conv_r_un = new Opcode(OpcodeValue.Conv_R_Un);
    public static readonly Opcode Unbox = new Opcode(OpcodeValue.Unbox);
    public static readonly Opcode Conv_ovf_i1_un = new Opcode(OpcodeValue.Conv_Ovf_I1_Un);
    public static readonly Opcode Conv_ovf_i2_un = new Opcode(OpcodeValue.Conv_Ovf_I2_Un);
    public static readonly Opcode Conv_ovf_i4_un = new Opcode(OpcodeValue.Conv_Ovf_I4_Un);
    public static readonly Opcode Conv_ovf_i8_un = new Opcode(OpcodeValue.Conv_Ovf_I8_Un);
    public static readonly Opcode Conv_ovf_u1_un = new Opcode(OpcodeValue.Conv_Ovf_U1_Un);
    public static readonly Opcode Conv_ovf_u2_un = new Opcode(OpcodeValue.Conv_Ovf_U2_Un);
    public static readonly Opcode Conv_ovf_u4_un = new Opcode(OpcodeValue.Conv_Ovf_U4_Un);
    public static readonly Opcode Conv_ovf_u8_un = new Opcode(OpcodeValue.Conv_Ovf_U8_Un);
    public static readonly Opcode Conv_ovf_i_un = new Opcode(OpcodeValue.Conv_Ovf_I_Un);
    public static readonly Opcode Conv_ovf_u_un = new Opcode(OpcodeValue.Conv_Ovf_U_Un);
    public static readonly Opcode Box = new Opcode(OpcodeValue.Box);
    public static readonly Opcode Unbox_any = new Opcode(OpcodeValue.Unbox_Any);
    public static readonly Opcode Conv_ovf_i1 = new Opcode(OpcodeValue.Conv_Ovf_I1);
    public static readonly Opcode Conv_ovf_u1 = new Opcode(OpcodeValue.Conv_Ovf_U1);
    public static readonly Opcode Conv_ovf_i2 = new Opcode(OpcodeValue.Conv_Ovf_I2);
    public static readonly Opcode Conv_ovf_u2 = new Opcode(OpcodeValue.Conv_Ovf_U2);
    public static readonly Opcode Conv_ovf_i4 = new Opcode(OpcodeValue.Conv_Ovf_I4);
    public static readonly Opcode Conv_ovf_u4 = new Opcode(OpcodeValue.Conv_Ovf_U4);
    public static readonly Opcode Conv_ovf_i8 = new Opcode(OpcodeValue.Conv_Ovf_I8);
    public static readonly Opcode Conv_ovf_u8 = new Opcode(OpcodeValue.Conv_Ovf_U8);
    public static readonly Opcode Conv_u2 = new Opcode(OpcodeValue.Conv_U2);
    public static readonly Opcode Conv_u1 = new Opcode(OpcodeValue.Conv_U1);
    public static readonly Opcode Conv_i = new Opcode(OpcodeValue.Conv_I);
    public static readonly Opcode Conv_ovf_i = new Opcode(OpcodeValue.Conv_Ovf_I);
    public static readonly Opcode Conv_ovf_u = new Opcode(OpcodeValue.Conv_Ovf_U);
    public static readonly Opcode Conv_u = new Opcode(OpcodeValue.Conv_U);
    public static readonly Opcode Ldftn = new Opcode(OpcodeValue.Ldftn);
    public static readonly Opcode Ldarg = new Opcode(OpcodeValue.Ldarg);
    public static readonly Opcode Ldarga = new Opcode(OpcodeValue.Ldarga);
    public static readonly Opcode Ldloca = new Opcode(OpcodeValue.Ldloca);
  }

  public class Instruction
  {
    public Instruction(int index, int offset, Opcode code, object operand)
    {
      Index = index;
      Offset = offset;
      Code = code;
      Operand = operand;
    }

    /// <summary>Position in the body's instruction array.</summary>
    public int Index { get; }
    public int Offset { get; }
    public Opcode Code { get; }

    /// <summary>
    /// The decoded operand: a number, a string, a branch target offset (int) or offsets (int[]), a local or argument
    /// index, or a metadata entity (IMetadataType, MethodInstantiation, FieldSpecification).
    /// </summary>
    public object Operand { get; }

    public int GetInt32Operand()
    {
      switch (Code.Value)
      {
        case OpcodeValue.Ldc_I4_M1: return -1;
        case OpcodeValue.Ldc_I4_0: return 0;
        case OpcodeValue.Ldc_I4_1: return 1;
        case OpcodeValue.Ldc_I4_2: return 2;
        case OpcodeValue.Ldc_I4_3: return 3;
        case OpcodeValue.Ldc_I4_4: return 4;
        case OpcodeValue.Ldc_I4_5: return 5;
        case OpcodeValue.Ldc_I4_6: return 6;
        case OpcodeValue.Ldc_I4_7: return 7;
        case OpcodeValue.Ldc_I4_8: return 8;
        default: return Convert.ToInt32(Operand);
      }
    }

    public long GetInt64Operand() => (long) Operand;
    public float GetSingleOperand() => (float) Operand;
    public double GetDoubleOperand() => (double) Operand;
    public string GetStringOperand() => (string) Operand;

    public int GetVariableIndexOperand()
    {
      switch (Code.Value)
      {
        case OpcodeValue.Ldarg_0: case OpcodeValue.Ldloc_0: case OpcodeValue.Stloc_0: return 0;
        case OpcodeValue.Ldarg_1: case OpcodeValue.Ldloc_1: case OpcodeValue.Stloc_1: return 1;
        case OpcodeValue.Ldarg_2: case OpcodeValue.Ldloc_2: case OpcodeValue.Stloc_2: return 2;
        case OpcodeValue.Ldarg_3: case OpcodeValue.Ldloc_3: case OpcodeValue.Stloc_3: return 3;
        default: return Convert.ToInt32(Operand);
      }
    }

    public IMetadataType GetMetadataTypeOperand() => (IMetadataType) Operand;

    public MethodInstantiation GetMethodInstantiationOperand() => (MethodInstantiation) Operand;

    public MethodSpecification GetMethodSpecificationOperand() => GetMethodInstantiationOperand().MethodSpecification;

    public FieldSpecification GetFieldSpecificationOperand() => (FieldSpecification) Operand;

    /// <summary>The branch target offsets of a switch.</summary>
    public int[] GetSwitchTargetsOperand() => (int[]) Operand;

    /// <summary>The signature of a calli.</summary>
    public MethodSignature GetMethodSignatureOperand() => (MethodSignature) Operand;

    /// <summary>The index, in the given instructions, of the instruction this branch jumps to.</summary>
    public int GetBranchTargetInstructionIndex(Instruction[] instructions) => GetInstructionIndex(instructions, (int) Operand);

    private static int GetInstructionIndex(Instruction[] instructions, int offset)
    {
      var index = Array.FindIndex(instructions, x => x.Offset == offset);
      if (index < 0) throw new InvalidOperationException($"No instruction at IL_{offset:X4}");
      return index;
    }

    public override string ToString() => $"IL_{Offset:X4}: {Code.Name}{(Operand == null ? "" : " " + FormatOperand())}";

    private string FormatOperand()
    {
      switch (Operand)
      {
        case string s: return "\"" + s + "\"";
        case int target when Code.OperandType == OperandType.X: return $"IL_{target:X4}";
        case int[] targets: return "(" + string.Join(", ", targets.Select(x => $"IL_{x:X4}")) + ")";
        default: return Operand.ToString();
      }
    }
  }
}
