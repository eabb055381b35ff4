using System.Linq;

namespace JetBrains.dotCover.Workspace.Contract.SourceCodeMapping
{
  /// <summary>
  /// A piece of code by its path in the assembly: type, member, signature and the nested functions (local functions,
  /// lambdas) down to it. The fields are those of the wire form RdSourceCodeInfo.
  /// </summary>
  public class SourceCodeInfo
  {
    public string AssemblyName { get; set; }
    public string TargetFrameworkId { get; set; }
    public string FullyQualifiedTypeName { get; set; }
    public string TypeMemberName { get; set; }
    public string MethodSignature { get; set; }
    public string ExplicitlyImplementedInterfaceSignature { get; set; }
    public NestedFunctionInfo[] NestedFunctionsPath { get; set; }

    public override string ToString() =>
      $"{AssemblyName} [{TargetFrameworkId}] {FullyQualifiedTypeName}" +
      (TypeMemberName == null ? "" : "." + (ExplicitlyImplementedInterfaceSignature == null ? "" : ExplicitlyImplementedInterfaceSignature + ".") + TypeMemberName) +
      (MethodSignature == null ? "" : " " + MethodSignature) +
      (NestedFunctionsPath == null ? "" : string.Concat(NestedFunctionsPath.Select(f => " / " + f)));
  }

  /// <summary>
  /// A local function (by name) or a lambda (by its index among the lambdas of its signature in the enclosing function).
  /// The fields are those of the wire form RdNestedFunctionInfo.
  /// </summary>
  public class NestedFunctionInfo
  {
    public int Index { get; set; }
    public string Signature { get; set; }
    public string ShortName { get; set; }

    public override string ToString() => (ShortName ?? "lambda#" + Index) + " " + Signature;
  }
}
