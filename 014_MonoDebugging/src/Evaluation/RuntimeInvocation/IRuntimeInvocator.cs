/*
 * Invokes methods in the debuggee within an evaluation context, and every declared member returns
 * its outcome as an InvocationResult. RuntimeInvoke takes a prepared InvocationInfo. The other
 * overloads pick a method by name, either on a target instance or on a static type. They can
 * optionally add generic type arguments, a different type to search, and argument types that
 * override those of the values. TValue must be a reference type.
 */
using JetBrains.Annotations;
using Mono.Debugging.Client;

namespace Mono.Debugging.Evaluation.RuntimeInvocation
{
  public interface IRuntimeInvocator<in TContext, in TType, TValue> where TValue : class
  {
    [NotNull]
    InvocationResult<TValue> RuntimeInvoke([NotNull] TContext ctx, [NotNull] InvocationInfo<TValue> invocationInfo);

    [NotNull]
    InvocationResult<TValue> InvokeInstanceMethod([NotNull] TContext ctx,
      [NotNull] TValue target,
      [NotNull] string methodName,
      params TValue[] argValues);

    [NotNull]
    InvocationResult<TValue> InvokeInstanceMethod([NotNull] TContext ctx,
      [NotNull] TValue target,
      [NotNull] string methodName,
      [NotNull] TType[] invocationTypeArgs,
      [CanBeNull] params TValue[] argValues);

    /// <summary>
    /// targetTypeOverride names the type to search instead of the target's own, and
    /// argTypesOverride may be null here.
    /// </summary>
    [NotNull]
    InvocationResult<TValue> InvokeInstanceMethod([NotNull] TContext ctx,
      [NotNull] TType targetTypeOverride,
      [NotNull] TValue target,
      [NotNull] string methodName,
      [NotNull] TType[] invocationTypeArgs,
      [CanBeNull] TType[] argTypesOverride,
      [NotNull] params TValue[] argValues);

    [NotNull]
    InvocationResult<TValue> InvokeStaticMethod([NotNull] TContext ctx,
      [NotNull] TType targetType,
      [NotNull] string methodName,
      [CanBeNull] params TValue[] argValues);

    [NotNull]
    InvocationResult<TValue> InvokeStaticMethod([NotNull] TContext ctx,
      [NotNull] TType targetType,
      [NotNull] string methodName,
      [NotNull] TType[] invocationTypeArgs,
      [CanBeNull] params TValue[] argValues);

    /// <summary>
    /// Unlike the instance overload, argTypesOverride is marked NotNull here.
    /// </summary>
    [NotNull]
    InvocationResult<TValue> InvokeStaticMethod([NotNull] TContext ctx,
      [NotNull] TType targetType,
      [NotNull] string methodName,
      [NotNull] TType[] invocationTypeArgs,
      [NotNull] TType[] argTypesOverride,
      [CanBeNull] params TValue[] argValues);
  }
}
