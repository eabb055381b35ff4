/*
 * Declares an engine that picks one method from candidates, given explicit type arguments and
 * argument types. The result reports success, no applicable method or ambiguity, and whether the
 * call binds in params form.
 */
namespace Mono.Debugging.Evaluation.OverloadResolution
{
  public interface IOverloadResolutionEngine<TType, TMethod>
  {
    ResolutionResult<TType, TMethod> Resolve(ResolutionMethodInfo<TType, TMethod>[] candidates,
      TType[] typeArgs, ResolutionArgumentInfo<TType>[] argumentTypes);
  }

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
