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
  }
}
