/*
 * Every public overload funnels into the private Invoke, which fills in default type arguments and
 * argument types and asks the adapter's method resolver for the one overload that fits. Invoke
 * then hands the target, the argument values and that resolution to the abstract RuntimeInvoke,
 * which each back end implements. Instance calls resolve against the target's runtime type unless
 * a type is passed in. Static calls pass a null target, and Invoke tells the resolver about that
 * through its last argument.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Evaluation.OverloadResolution;

namespace Mono.Debugging.Evaluation.RuntimeInvocation
{
  /// <summary>
  /// Calls methods in the debuggee by name: resolves the overload for the arguments' types through the adapter's
  /// method resolver, then leaves the call itself to the back end.
  /// </summary>
  public abstract class RuntimeInvocator<TContext, TType, TValue> : IRuntimeInvocator<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    protected RuntimeInvocator([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter, [NotNull] ILogger logger)
    {
      Adapter = adapter;
      Logger = logger;
    }

    [NotNull] public IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; }
    [NotNull] protected ILogger Logger { get; }

    /// <summary>
    /// Receives only calls whose overload resolution found neither no applicable method nor an
    /// ambiguity; the back end performs the actual call in the debuggee.
    /// </summary>
    public abstract InvocationResult<TValue> RuntimeInvoke(TContext ctx, InvocationInfo<TValue> invocationInfo);

    public InvocationResult<TValue> InvokeInstanceMethod(TContext ctx, TValue target, string methodName, params TValue[] argValues) =>
      InvokeInstanceMethod(ctx, target, methodName, Adapter.EmptyTypeArray, argValues);

    /// <summary>
    /// The target's runtime type comes from the adapter, and the argument types are left null so
    /// that Invoke reads them from the argument values.
    /// </summary>
    public InvocationResult<TValue> InvokeInstanceMethod(TContext ctx, TValue target, string methodName, TType[] invocationTypeArgs, params TValue[] argValues) =>
      InvokeInstanceMethod(ctx, Adapter.GetValueType(ctx, target), target, methodName, invocationTypeArgs, null, argValues);

    /// <summary>
    /// Resolves against targetTypeOverride instead of the target's runtime type, and uses
    /// argTypesOverride, when given, instead of the values' types.
    /// </summary>
    public InvocationResult<TValue> InvokeInstanceMethod(TContext ctx, TType targetTypeOverride, TValue target, string methodName, TType[] invocationTypeArgs,
      TType[] argTypesOverride, params TValue[] argValues) =>
      Invoke(ctx, targetTypeOverride, target, methodName, invocationTypeArgs, argTypesOverride, argValues);

    public InvocationResult<TValue> InvokeStaticMethod(TContext ctx, TType targetType, string methodName, params TValue[] argValues) =>
      InvokeStaticMethod(ctx, targetType, methodName, Adapter.EmptyTypeArray, argValues);

    public InvocationResult<TValue> InvokeStaticMethod(TContext ctx, TType targetType, string methodName, TType[] invocationTypeArgs, params TValue[] argValues) =>
      Invoke(ctx, targetType, null, methodName, invocationTypeArgs, null, argValues);

    /// <summary>
    /// Giving argTypesOverride lets overloads be chosen by types other than the values' runtime
    /// types.
    /// </summary>
    public InvocationResult<TValue> InvokeStaticMethod(TContext ctx, TType targetType, string methodName, TType[] invocationTypeArgs, TType[] argTypesOverride,
      params TValue[] argValues) =>
      Invoke(ctx, targetType, null, methodName, invocationTypeArgs, argTypesOverride, argValues);

    private InvocationResult<TValue> Invoke(TContext ctx, TType type, [CanBeNull] TValue target, string methodName, TType[] typeArgs, [CanBeNull] TType[] argTypes,
      TValue[] argValues)
    {
      // Runs before any resolution, so a context that forbids method evaluation never reaches the
      // resolver or the debuggee.
      ctx.AssertMethodEvaluationAllowed();
      argValues = argValues ?? Adapter.EmptyValueArray;
      // When no types are given, each argument's runtime type is used in order; two arguments give
      // a two-element type array, and a null argument array becomes the empty type array.
      argTypes = argTypes ?? argValues.Select(x => Adapter.GetValueType(ctx, x)).ToArray();
      // A null typeArgs becomes the adapter's empty type array; the last argument is true exactly
      // when there is no target, that is for static calls.
      var resolution = Adapter.MethodResolver.ResolveMethod(ctx, type, methodName, typeArgs ?? Adapter.EmptyTypeArray, argTypes, target == null);
      // Only these two outcomes throw; every other resolution kind falls through to the back end.
      switch (resolution.Kind)
      {
        case ResolutionResultKind.NoApplicableMethods:
          throw new EvaluatorException($"Method '{methodName}' not found in type '{Adapter.GetTypeName(ctx, type)}'");
        case ResolutionResultKind.Ambigious:
          throw new EvaluatorException($"The call to '{methodName}' is ambiguous");
      }
      return RuntimeInvoke(ctx, new InvocationInfo<TValue>(target, argValues, resolution));
    }
  }
}
