/*
 * Names the outcomes of overload resolution and a result type that reports the outcome and whether
 * the call was a params invocation.
 */
namespace Mono.Debugging.Evaluation.OverloadResolution
{
  public enum ResolutionResultKind
  {
    Success,
    NoApplicableMethods,
    Ambigious
  }

  public interface IResolutionResult
  {
    ResolutionResultKind Kind { get; }
    bool ParamsInvocation { get; }
  }
}
