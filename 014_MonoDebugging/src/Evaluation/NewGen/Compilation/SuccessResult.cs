/*
 * Holds the output of a successful expression compile: the generated assembly bytes plus the names
 * of the type and method that ILEvaluator looks up in those bytes and runs.
 */
using System.Collections.Generic;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
  public class SuccessResult : ICompilationResult
  {
    public byte[] Assembly { get; }

    public string MethodName { get; }

    public string TypeName { get; }

    /// <summary>
    /// When non-null, ILEvaluator applies these to the evaluation context before running the
    /// method.
    /// </summary>
    public IReadOnlyCollection<string> FormatSpecifiers { get; }

    public SuccessResult(byte[] assembly, string methodName, string typeName, IReadOnlyCollection<string> formatSpecifiers)
    {
      Assembly = assembly;
      MethodName = methodName;
      TypeName = typeName;
      FormatSpecifiers = formatSpecifiers;
    }
  }
}
