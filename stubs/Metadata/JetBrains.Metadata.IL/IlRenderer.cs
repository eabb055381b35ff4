// Stand-in for the maker's metadata library (JetBrains.Metadata.IL.IlRenderer): one IL instruction as text, the way
// disassemblers list it ("IL_0004: ldfld System.Int32 C::x").
using System.Linq;
using JetBrains.Metadata.Reader.API;

namespace JetBrains.Metadata.IL
{
  public static class IlRenderer
  {
    public static string GetInstructionString(Instruction instruction)
    {
      var text = $"IL_{instruction.Offset:X4}: {instruction.Code.Name}";
      var operand = RenderOperand(instruction);
      return operand == null ? text : text + " " + operand;
    }

    private static string RenderOperand(Instruction instruction)
    {
      switch (instruction.Operand)
      {
        case null: return null;
        case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        case int[] targets: return "(" + string.Join(", ", targets.Select(x => $"IL_{x:X4}")) + ")";
        case MethodInstantiation method: return RenderMethod(method.MethodSpecification.Method);
        case MethodSpecification method: return RenderMethod(method.Method);
        case IMetadataMethod method: return RenderMethod(method);
        case FieldSpecification field: return RenderField(field.Field);
        case IMetadataField field: return RenderField(field);
        case IMetadataType type: return type.FullName;
      }
      var code = instruction.Code.EmitOperandType;
      if (code == System.Reflection.Emit.OperandType.InlineBrTarget || code == System.Reflection.Emit.OperandType.ShortInlineBrTarget)
        return $"IL_{instruction.Operand:X4}";
      return System.Convert.ToString(instruction.Operand, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static string RenderMethod(IMetadataMethod method) =>
      $"{method.ReturnValue?.Type?.FullName} {method.DeclaringType?.FullyQualifiedName}::{method.Name}({string.Join(", ", method.Parameters.Select(p => p.Type?.FullName))})";

    private static string RenderField(IMetadataField field) => $"{field.Type?.FullName} {field.DeclaringType?.FullyQualifiedName}::{field.Name}";
  }
}
