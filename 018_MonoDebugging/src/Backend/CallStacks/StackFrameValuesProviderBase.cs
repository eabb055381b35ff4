/*
 * Reads a frame's values for the front end. Each public method creates a fresh evaluation context
 * for the frame, asks a subclass for value references in that context, drops null references and
 * turns the rest into ObjectValue instances with the given options. Failures are logged as
 * warnings. A failed expression comes back as an error value, and a failed frame read comes back
 * as an empty array, so callers never see the exception. The native-frame subclass accepts only
 * frames whose properties say they are not managed, and it yields no values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Backend.CallStacks
{
  /// <summary>
  /// Turns the value references a frame kind provides (locals, parameters, this, the exception) into values, in an
  /// evaluation context made for the frame; errors become error values rather than exceptions.
  /// </summary>
  public abstract class StackFrameValuesProviderBase<TFrame, TContext, TType, TValue> : IStackFrameValuesProvider<TFrame>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    protected StackFrameValuesProviderBase([NotNull] ILogger logger)
    {
      Logger = logger;
    }

    [NotNull] protected ILogger Logger { get; }

    /// <summary>
    /// GetExpressionValue calls the adaptor without a null check. If it is unset, the resulting
    /// exception is caught there and returned as an error value.
    /// </summary>
    [Injected]
    public IObjectValueAdaptor<TContext, TType, TValue> Adaptor { get; protected internal set; }

    public abstract bool IsApplicable(IStackFrame<TFrame> frame);

    /// <summary>
    /// Every public read calls this anew, so two reads never share a context, and a failure here is
    /// caught like any other.
    /// </summary>
    [NotNull] protected abstract TContext CreateEvaluationContext([NotNull] IStackFrame<TFrame> frame, [NotNull] IEvaluationOptions options);

    /// <summary>
    /// The sequences may contain null references, which ToValues filters out.
    /// </summary>
    protected abstract IEnumerable<ValueReference<TContext, TType, TValue>> DoGetLocalVariables(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options);
    protected abstract IEnumerable<ValueReference<TContext, TType, TValue>> DoGetParameters(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options);
    /// <summary>
    /// Null means the frame has no such value. Callers wrap it in a one-element array, and the null
    /// filter turns that into no value.
    /// </summary>
    [CanBeNull] protected abstract ValueReference<TContext, TType, TValue> DoGetThisReference(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options);
    [CanBeNull] protected abstract ValueReference<TContext, TType, TValue> DoGetCurrentExceptionReference(IStackFrame<TFrame> frame, TContext ctx);

    public virtual ObjectValue GetExpressionValue(IStackFrame<TFrame> frame, string expression, IEvaluationOptions options)
    {
      try
      {
        return Adaptor.GetExpressionValue(CreateEvaluationContext(frame, options), expression);
      }
      catch (Exception e)
      {
        Logger.Warn(e, $"Failed to evaluate '{expression}'");
        // The path is the whole expression as a single name, so the error value's Name is the
        // expression text: evaluating "a.b" gives Name "a.b".
        return ObjectValue.CreateError(null, new ObjectPath(expression), null, e.Message, ObjectValueFlags.None);
      }
    }

    /// <summary>
    /// The result is ordered as this, then parameters, then locals. Each part creates its own
    /// context and catches its own errors, so a failing part leaves the others in the result.
    /// </summary>
    public ObjectValue[] GetAllLocals(IStackFrame<TFrame> frame, IEvaluationOptions options)
    {
      var thisReference = GetThisReference(frame, options);
      var result = new List<ObjectValue>();
      if (thisReference != null) result.Add(thisReference);
      result.AddRange(GetParameters(frame, options));
      result.AddRange(GetLocalVariables(frame, options));
      return result.ToArray();
    }

    public ObjectValue[] GetLocalVariables(IStackFrame<TFrame> frame, IEvaluationOptions options) =>
      ToValues(frame, options, ctx => DoGetLocalVariables(frame, ctx, options));

    public ObjectValue[] GetParameters(IStackFrame<TFrame> frame, IEvaluationOptions options) =>
      ToValues(frame, options, ctx => DoGetParameters(frame, ctx, options));

    /// <summary>
    /// A null reference is filtered out, leaving an empty array, so FirstOrDefault gives null
    /// rather than an error value.
    /// </summary>
    public ObjectValue GetThisReference(IStackFrame<TFrame> frame, IEvaluationOptions options) =>
      ToValues(frame, options, ctx => new[] {DoGetThisReference(frame, ctx, options)}).FirstOrDefault();

    public ExceptionInfo GetCurrentException(IStackFrame<TFrame> frame, IEvaluationOptions options)
    {
      var value = ToValues(frame, options, ctx => new[] {DoGetCurrentExceptionReference(frame, ctx)}).FirstOrDefault();
      // When there is no exception reference, or reading it failed, the result is null instead of
      // an ExceptionInfo.
      return value == null ? null : new ExceptionInfo(value);
    }

    private ObjectValue[] ToValues(IStackFrame<TFrame> frame, IEvaluationOptions options, Func<TContext, IEnumerable<ValueReference<TContext, TType, TValue>>> references)
    {
      try
      {
        var ctx = CreateEvaluationContext(frame, options);
        // ToArray forces the lazy query inside the try. Errors raised while enumerating references
        // or creating values are caught here, not later in a caller.
        return references(ctx).Where(x => x != null).Select(x => x.CreateObjectValue(options)).ToArray();
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Failed to read the values of a frame");
        // A fresh empty array, so callers always get a non-null result.
        return new ObjectValue[0];
      }
    }
  }

  /// <summary>
  /// A frame without managed values (native code): no locals, parameters, this or exception, and no evaluation.
  /// </summary>
  public abstract class NativeFrameValuesProvider<TFrame, TContext, TType, TValue> : StackFrameValuesProviderBase<TFrame, TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    protected NativeFrameValuesProvider([NotNull] ILogger logger) : base(logger)
    {
    }

    /// <summary>
    /// When Properties is null the comparison is false, so a frame of unknown kind is not treated
    /// as native.
    /// </summary>
    public override bool IsApplicable(IStackFrame<TFrame> frame) => frame.Properties?.IsManaged == false;

    /// <summary>
    /// Answers without creating a context. The other reads still create one through ToValues and
    /// then find nothing.
    /// </summary>
    public override ObjectValue GetExpressionValue(IStackFrame<TFrame> frame, string expression, IEvaluationOptions options) =>
      ObjectValue.CreateFrameEvaluationNotSupportedError(expression);

    protected override IEnumerable<ValueReference<TContext, TType, TValue>> DoGetLocalVariables(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options) =>
      Enumerable.Empty<ValueReference<TContext, TType, TValue>>();

    protected override IEnumerable<ValueReference<TContext, TType, TValue>> DoGetParameters(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options) =>
      Enumerable.Empty<ValueReference<TContext, TType, TValue>>();

    protected override ValueReference<TContext, TType, TValue> DoGetThisReference(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options) => null;

    protected override ValueReference<TContext, TType, TValue> DoGetCurrentExceptionReference(IStackFrame<TFrame> frame, TContext ctx) => null;
  }
}
