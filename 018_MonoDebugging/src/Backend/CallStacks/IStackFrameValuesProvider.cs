/*
 * Evaluates values in the scope of one stack frame, each call under evaluation options. It covers
 * an expression, all locals, locals and parameters separately, the this reference and the current
 * exception. IsApplicable decides whether the provider handles a frame, and the last two lookups
 * may return null.
 */
using JetBrains.Annotations;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Backend.CallStacks
{
  public interface IStackFrameValuesProvider<in TFrame>
  {
    bool IsApplicable(IStackFrame<TFrame> frame);
    ObjectValue GetExpressionValue(IStackFrame<TFrame> frame, string expression, IEvaluationOptions options);
    ObjectValue[] GetAllLocals(IStackFrame<TFrame> frame, IEvaluationOptions options);
    ObjectValue[] GetLocalVariables(IStackFrame<TFrame> frame, IEvaluationOptions options);
    ObjectValue[] GetParameters(IStackFrame<TFrame> frame, IEvaluationOptions options);
    [CanBeNull]
    ObjectValue GetThisReference(IStackFrame<TFrame> frame, IEvaluationOptions options);
    [CanBeNull]
    ExceptionInfo GetCurrentException(IStackFrame<TFrame> frame, IEvaluationOptions options);
  }
}
