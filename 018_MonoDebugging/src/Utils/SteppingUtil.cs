/*
 * Decides whether a sequence point can be skipped while stepping because all its IL only loads
 * arguments, locals, constants or strings, stores locals, converts, boxes or unboxes.
 */
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using OpCodes = JetBrains.Metadata.IL.Opcodes;
using OpCode = JetBrains.Metadata.IL.Opcode;


namespace Mono.Debugging.Utils
{
  public static class SteppingUtil
  {
    /// <summary>
    /// The set holds no calls, branches or field accesses, so any such instruction keeps a sequence
    /// point from being ignored.
    /// </summary>
    public static readonly HashSet<OpCode> IgnoredOpCodes = new HashSet<OpCode>
    {
      OpCodes.Ldarg, OpCodes.Ldarg_0, OpCodes.Ldarg_1, OpCodes.Ldarg_2, OpCodes.Ldarg_3, OpCodes.Ldarga,
      OpCodes.Ldarg_s, OpCodes.Ldarga_s, OpCodes.Ldc_i4, OpCodes.Ldc_i4_0, OpCodes.Ldc_i4_1, OpCodes.Ldc_i4_2,
      OpCodes.Ldc_i4_3, OpCodes.Ldc_i4_4, OpCodes.Ldc_i4_5, OpCodes.Ldc_i4_6, OpCodes.Ldc_i4_7, OpCodes.Ldc_i4_8,
      OpCodes.Ldc_i4_m1, OpCodes.Ldc_i4_s, OpCodes.Ldc_r4, OpCodes.Ldc_r8, OpCodes.Stloc_0, OpCodes.Stloc_1,
      OpCodes.Stloc_2, OpCodes.Stloc_3, OpCodes.Stloc_s, OpCodes.Ldloc_0, OpCodes.Ldloc_1, OpCodes.Ldloc_2,
      OpCodes.Ldloc_3, OpCodes.Ldloca, OpCodes.Ldloc_s, OpCodes.Ldloca_s, OpCodes.Conv_i, OpCodes.Conv_i1,
      OpCodes.Conv_i2, OpCodes.Conv_i4, OpCodes.Conv_i8, OpCodes.Conv_ovf_i, OpCodes.Conv_ovf_i1, OpCodes.Conv_ovf_i1_un,
      OpCodes.Conv_ovf_i2, OpCodes.Conv_ovf_i2_un, OpCodes.Conv_ovf_i4, OpCodes.Conv_ovf_i4_un, OpCodes.Conv_ovf_i8,
      OpCodes.Conv_ovf_i8_un, OpCodes.Conv_ovf_i_un, OpCodes.Conv_ovf_u, OpCodes.Conv_ovf_u1, OpCodes.Conv_ovf_u1_un,
      OpCodes.Conv_ovf_u2, OpCodes.Conv_ovf_u2_un, OpCodes.Conv_ovf_u4, OpCodes.Conv_ovf_u4_un, OpCodes.Conv_ovf_u8,
      OpCodes.Conv_ovf_u8_un, OpCodes.Conv_ovf_u_un, OpCodes.Conv_r4, OpCodes.Conv_r8, OpCodes.Conv_r_un,
      OpCodes.Conv_u, OpCodes.Conv_u1, OpCodes.Conv_u2, OpCodes.Conv_u4, OpCodes.Conv_u8, OpCodes.Box, OpCodes.Unbox,
      OpCodes.Unbox_any, OpCodes.Ldstr
    };

    public static bool ShouldBeIgnored(this ExtendedSequencePoint sequencePoint)
    {
      // All returns true on an empty instruction list, so a sequence point without instructions is
      // ignored. Example: ldarg.0, ldc.i4.1, stloc.0 is ignored; appending a call makes it count.
      return sequencePoint.Instructions.All(x => IgnoredOpCodes.Contains(x.Instruction.Code)); 
    }
  }
}
