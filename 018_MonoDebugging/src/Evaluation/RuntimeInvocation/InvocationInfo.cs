using JetBrains.Annotations;
using Mono.Debugging.Evaluation.OverloadResolution;

namespace Mono.Debugging.Evaluation.RuntimeInvocation
{
  /// <summary>
  /// A resolved call to make in the debuggee: the method chosen by overload resolution, the receiver (null for a
  /// static method) and the argument values.
  /// </summary>
  public class InvocationInfo<TValue> where TValue : class
  {
    public InvocationInfo([CanBeNull] TValue @this, [NotNull] TValue[] arguments, [NotNull] IResolutionResult resolutionResult)
    {
      This = @this;
      Arguments = arguments;
      ResolutionResult = resolutionResult;
    }

    [CanBeNull] public TValue This { get; }
    [NotNull] public TValue[] Arguments { get; }
    [NotNull] public IResolutionResult ResolutionResult { get; }

    /// <summary>The arguments go to a params array.</summary>
    public bool ParamsInvocation => ResolutionResult.ParamsInvocation;
  }

  /// <summary>What a call returned, and the values of its out and ref arguments.</summary>
  public class InvocationResult<TValue> where TValue : class
  {
    public InvocationResult([CanBeNull] TValue result, [CanBeNull] TValue[] outArgs = null)
    {
      Result = result;
      OutArgs = outArgs;
    }

    [CanBeNull] public TValue Result { get; }
    [CanBeNull] public TValue[] OutArgs { get; }
  }
}
