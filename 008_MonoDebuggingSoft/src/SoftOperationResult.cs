using Mono.Debugger.Soft;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// Call result plus out-argument values, which are null when the call threw.
  /// </summary>
  internal class SoftOperationResult : OperationResult<Value>
  {
    public SoftOperationResult(Value result, bool resultIsException, Value[] outArgs) :
      base(result, resultIsException)
    {
      OutArgs = outArgs;
    }

    public Value[] OutArgs { get; private set; }

    /// <summary>
    /// Throws where the call threw in the debuggee: the exception's type and message (read from it) become the
    /// evaluation's error.
    /// </summary>
    public SoftOperationResult ThrowIfException(SoftDebuggerAdaptor adapter, SoftEvaluationContext ctx)
    {
      if (!ResultIsException)
        return this;
      var type = adapter.GetValueTypeName(ctx, Result);
      string message;
      try
      {
        message = adapter.CallToString(ctx, adapter.GetMember(ctx, null, Result, "Message")?.Value);
      }
      catch (EvaluatorException)
      {
        message = null;
      }
      throw new SyntheticEvaluatorExceptionThrownException(type, message ?? "Exception of type " + type);
    }
  }
}
