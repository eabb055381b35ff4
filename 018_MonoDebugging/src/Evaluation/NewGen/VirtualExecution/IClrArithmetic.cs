/*
 * Declares arithmetic on boxed CLR primitives driven by IL opcodes: conversions, unary and binary
 * operations with a signedness flag, comparisons, and the taken-or-not decision for branch
 * instructions.
 */
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  public interface IClrArithmetic
  {
    object Conv(Opcode conv, object value);
    object Conv(object value, ElementType toType);
    object EvaluateUnary(Opcode unaryOperation, object value, bool signed);
    object EvaluateBinary(Opcode binaryOperation, object value1, object value2, bool signed);
    int Compare(Opcode opcode, object primitive1, object primitive2);
    bool ShouldBranch(Opcode branchInstruction, object value1, object value2);
  }
}
