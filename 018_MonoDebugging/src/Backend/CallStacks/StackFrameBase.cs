/*
 * Shared base of call stack frames: subclasses supply the underlying frame object and its caller.
 * The base answers property and value questions by asking provider collections, which pick a
 * provider for this frame. Every ObjectValue it returns is stamped with this frame as its parent
 * frame.
 */
using System;
using JetBrains.Annotations;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Backend.CallStacks
{
  /// <summary>
  /// A frame whose properties come from the first applicable properties provider (computed once) and whose values
  /// come from the first applicable values provider.
  /// </summary>
  public abstract class StackFrameBase<TFrame> : IStackFrame<TFrame>
  {
    private readonly IStackFramePropertiesProviders<TFrame> myFramePropertiesProviders;
    private readonly IStackFrameValuesProviders<TFrame> myValuesProviders;
    private readonly IDebuggerSessionInternal mySession;
    private readonly Lazy<IStackFrameProperties> myProperties;

    protected StackFrameBase(int index, [NotNull] IStackFramePropertiesProviders<TFrame> framePropertiesProviders,
      [NotNull] IStackFrameValuesProviders<TFrame> valuesProviders, [NotNull] IDebuggerSessionInternal session)
    {
      Index = index;
      myFramePropertiesProviders = framePropertiesProviders;
      myValuesProviders = valuesProviders;
      mySession = session;
      // Default options only, computed on the first read of Properties; Lazy runs the factory once
      // even with several threads.
      myProperties = new Lazy<IStackFrameProperties>(() => GetProperties(FramePropertiesCalculationOptions.Default));
    }

    public int Index { get; }
    public abstract TFrame Frame { get; }
    public abstract IStackFrame<TFrame> CallerFrame { get; }
    public IStackFrameProperties Properties => myProperties.Value;
    public IDebuggerSession DebuggerSession => mySession;
    /// <summary>
    /// Null properties count as no debug info.
    /// </summary>
    public bool HasDebugInfo => Properties?.HasDebugInfo == true;

    /// <summary>Properties computed anew with the given options (for example, asking the host for symbols).</summary>
    public IStackFrameProperties GetProperties([NotNull] FramePropertiesCalculationOptions options) =>
      myFramePropertiesProviders.GetPropertiesProvider(this).GetFrameProperties(this, options);

    /// <summary>
    /// Looked up again on every value request rather than kept.
    /// </summary>
    private IStackFrameValuesProvider<TFrame> ValuesProvider => myValuesProviders.GetValuesProvider(this);

    public ObjectValue GetExpressionValue(string expression, IEvaluationOptions options) => WithParent(ValuesProvider.GetExpressionValue(this, expression, options));
    public ObjectValue[] GetAllLocals(IEvaluationOptions options) => WithParent(ValuesProvider.GetAllLocals(this, options));
    public ObjectValue[] GetLocalVariables(IEvaluationOptions options) => WithParent(ValuesProvider.GetLocalVariables(this, options));
    public ObjectValue[] GetParameters(IEvaluationOptions options) => WithParent(ValuesProvider.GetParameters(this, options));
    public ObjectValue GetThisReference(IEvaluationOptions options) => WithParent(ValuesProvider.GetThisReference(this, options));
    /// <summary>
    /// Exception info is passed through as is, without a parent frame.
    /// </summary>
    public ExceptionInfo GetException(IEvaluationOptions options) => ValuesProvider.GetCurrentException(this, options);

    private ObjectValue WithParent(ObjectValue value)
    {
      // Null values pass through unchanged.
      if (value != null) value.ParentFrame = this;
      return value;
    }

    private ObjectValue[] WithParent(ObjectValue[] values)
    {
      // Stamps the elements in place and returns the same array; null elements are left alone.
      foreach (var value in values) WithParent(value);
      return values;
    }

    /// <summary>
    /// Gives, for example, '#2 Foo': the display name, falling back to the method name, and nothing
    /// after the index when both are missing.
    /// </summary>
    public override string ToString() => $"#{Index} {Properties?.DisplayName ?? Properties?.MethodName}";
  }
}
