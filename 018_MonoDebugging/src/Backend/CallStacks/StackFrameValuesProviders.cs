/*
 * Picks for a frame the first provider in the injected sequence whose IsApplicable accepts it, so
 * the order of that sequence decides between providers that overlap. When none accepts, a fallback
 * gives an empty result for every request. That is an evaluation-not-supported error for
 * expressions, empty arrays for locals and parameters, and null for this and the current
 * exception.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Backend.CallStacks
{
  [DebuggerSessionComponent]
  internal class StackFrameValuesProviders<TFrame> : IStackFrameValuesProviders<TFrame>
  {
    private readonly IEnumerable<IStackFrameValuesProvider<TFrame>> myProviders;

    /// <summary>
    /// A static field in a generic class, so one fallback is shared per TFrame.
    /// </summary>
    private static readonly DefaultFrameValuesProvider DefaultProvider = new DefaultFrameValuesProvider();

    public StackFrameValuesProviders(IEnumerable<IStackFrameValuesProvider<TFrame>> providers)
    {
      myProviders = providers;
    }

    public IStackFrameValuesProvider<TFrame> GetValuesProvider(IStackFrame<TFrame> frame)
    {
      foreach (var valuesProvider in myProviders)
      {
        if (valuesProvider.IsApplicable(frame))
          return valuesProvider;
      }

      return DefaultProvider;
    }

    private class DefaultFrameValuesProvider : IStackFrameValuesProvider<TFrame>
    {
      public bool IsApplicable (IStackFrame<TFrame> frame)
      {
        // Accepting every frame is harmless, since GetValuesProvider falls back to it only after
        // the loop.
        return true;
      }

      public ObjectValue GetExpressionValue (IStackFrame<TFrame> frame, string expression, IEvaluationOptions options)
      {
        // Returns an error value, not null.
        return ObjectValue.CreateFrameEvaluationNotSupportedError (expression);
      }

      public ObjectValue[] GetAllLocals (IStackFrame<TFrame> frame, IEvaluationOptions options)
      {
        return EmptyArray<ObjectValue>.Instance;
      }

      public ObjectValue[] GetLocalVariables (IStackFrame<TFrame> frame, IEvaluationOptions options)
      {
        return EmptyArray<ObjectValue>.Instance;
      }

      public ObjectValue[] GetParameters (IStackFrame<TFrame> frame, IEvaluationOptions options)
      {
        return EmptyArray<ObjectValue>.Instance;
      }

      public ObjectValue GetThisReference (IStackFrame<TFrame> frame, IEvaluationOptions options)
      {
        return null;
      }

      public ExceptionInfo GetCurrentException (IStackFrame<TFrame> frame, IEvaluationOptions options)
      {
        return null;
      }
    }
  }
}
