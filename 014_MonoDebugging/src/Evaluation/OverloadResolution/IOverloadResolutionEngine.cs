namespace Mono.Debugging.Evaluation.OverloadResolution
{
  /// <summary>
  /// Generic over type and method models, so the same resolution rules serve any backend.
  /// </summary>
  public interface IOverloadResolutionEngine<TType, TMethod> {
    // A shared entry point for function member (method, constructor, indexer) invocation and delegate
    // construction.
    // Performs overload resolution.
    ResolutionResult<TType, TMethod> Resolve(
      ResolutionMethodInfo<TType, TMethod>[] candidates,
      TType[] typeArgs,
      ResolutionArgumentInfo<TType>[] argumentTypes);
  }
}
