/*
 * Marks a sequence point as ignorable when every IL instruction in it comes from a fixed set of
 * simple opcodes.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.IL;
using Mono.Debugging.Client.ManagedSymbols;

namespace Mono.Debugging.Utils
{
  public static class SteppingUtil
  {
        
    /// <summary>
    /// The set covers argument, constant and local loads (including address loads), short-form
    /// local stores, numeric conversions, boxing, unboxing and string literal loads. None of these
    /// calls a method, branches or accesses a field.
    /// </summary>
    public static readonly HashSet<Opcode> IgnoredOpCodes = new HashSet<Opcode>()
    {
      Opcodes.Ldarg,
      Opcodes.Ldarg_0,
      Opcodes.Ldarg_1,
      Opcodes.Ldarg_2,
      Opcodes.Ldarg_3,
      Opcodes.Ldarga,
      Opcodes.Ldarg_s,
      Opcodes.Ldarga_s,
      Opcodes.Ldc_i4,
      Opcodes.Ldc_i4_0,
      Opcodes.Ldc_i4_1,
      Opcodes.Ldc_i4_2,
      Opcodes.Ldc_i4_3,
      Opcodes.Ldc_i4_4,
      Opcodes.Ldc_i4_5,
      Opcodes.Ldc_i4_6,
      Opcodes.Ldc_i4_7,
      Opcodes.Ldc_i4_8,
      Opcodes.Ldc_i4_m1,
      Opcodes.Ldc_i4_s,
      Opcodes.Ldc_r4,
      Opcodes.Ldc_r8,
      Opcodes.Stloc_0,
      Opcodes.Stloc_1,
      Opcodes.Stloc_2,
      Opcodes.Stloc_3,
      Opcodes.Stloc_s,
      Opcodes.Ldloc_0,
      Opcodes.Ldloc_1,
      Opcodes.Ldloc_2,
      Opcodes.Ldloc_3,
      Opcodes.Ldloca,
      Opcodes.Ldloc_s,
      Opcodes.Ldloca_s,
      Opcodes.Conv_i,
      Opcodes.Conv_i1,
      Opcodes.Conv_i2,
      Opcodes.Conv_i4,
      Opcodes.Conv_i8,
      Opcodes.Conv_ovf_i,
      Opcodes.Conv_ovf_i1,
      Opcodes.Conv_ovf_i1_un,
      Opcodes.Conv_ovf_i2,
      Opcodes.Conv_ovf_i2_un,
      Opcodes.Conv_ovf_i4,
      Opcodes.Conv_ovf_i4_un,
      Opcodes.Conv_ovf_i8,
      Opcodes.Conv_ovf_i8_un,
      Opcodes.Conv_ovf_i_un,
      Opcodes.Conv_ovf_u,
      Opcodes.Conv_ovf_u1,
      Opcodes.Conv_ovf_u1_un,
      Opcodes.Conv_ovf_u2,
      Opcodes.Conv_ovf_u2_un,
      Opcodes.Conv_ovf_u4,
      Opcodes.Conv_ovf_u4_un,
      Opcodes.Conv_ovf_u8,
      Opcodes.Conv_ovf_u8_un,
      Opcodes.Conv_ovf_u_un,
      Opcodes.Conv_r4,
      Opcodes.Conv_r8,
      Opcodes.Conv_r_un,
      Opcodes.Conv_u,
      Opcodes.Conv_u1,
      Opcodes.Conv_u2,
      Opcodes.Conv_u4,
      Opcodes.Conv_u8,
      Opcodes.Box,
      Opcodes.Unbox,
      Opcodes.Unbox_any,
      Opcodes.Ldstr
    };
    
    public static bool ShouldBeIgnored(this ExtendedSequencePoint sequencePoint)
    {
      // All returns true on an empty sequence, so a point with no instructions counts as
      // ignorable. A point holding ldloc.0, ldc.i4.1 and a call is not ignorable, because the call
      // is outside the set.
      return sequencePoint.Instructions.All(x => IgnoredOpCodes.Contains(x.Instruction.Code));
    }
  }
}
