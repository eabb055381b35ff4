/*
 * Carries the compiler's error message when expression compilation fails.
 */
namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
  public class FailedResult : ICompilationResult
  {
    public string ErrorMessage { get; }

    public FailedResult(string errorMessage)
    {
      ErrorMessage = errorMessage;
    }
  }
}
