namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
  /// <summary>What compiling an expression gave: a SuccessResult with the assembly, or a FailedResult with the error.</summary>
  public interface ICompilationResult
  {
  }
}
