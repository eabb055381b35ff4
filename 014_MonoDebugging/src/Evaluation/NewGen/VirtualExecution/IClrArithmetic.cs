/*
 * Performs IL-level arithmetic on primitive values held as object. It converts by opcode or by
 * element type, evaluates unary and binary operations with a signedness flag, compares by opcode,
 * and decides branch instructions.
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
