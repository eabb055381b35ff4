using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation.EvaluatorExceptions;

namespace Mono.Debugging.Evaluation
{
  /// <summary>What every evaluation context offers its values: the options it evaluates with.</summary>
  public interface IEvaluationContext
  {
    [NotNull] IEvaluationOptions Options { get; }
  }

  /// <summary>
  /// Where and how an expression is evaluated: the session, the application domain and the options. A context is
  /// not changed once made; the With* methods give a modified copy.
  /// </summary>
  public abstract class EvaluationContext : IEvaluationContext
  {
    protected EvaluationContext([NotNull] IEvaluationOptions options)
    {
      Options = options;
    }

    public IEvaluationOptions Options { get; private set; }

    [NotNull] public abstract IDebuggerSessionInternal Session { get; }

    /// <summary>The id of the application domain the evaluation runs in.</summary>
    public virtual ulong AppDomainId => 0;

    /// <summary>Cancelled when the evaluation is to stop.</summary>
    public virtual CancellationToken CancellationToken => CancellationToken.None;

    /// <summary>A copy of the context with other options.</summary>
    [NotNull]
    public EvaluationContext WithOptions([NotNull] IEvaluationOptions options)
    {
      var copy = Clone();
      copy.Options = options;
      return copy;
    }

    /// <summary>A copy of the context; subclasses that own more than fields override it.</summary>
    [NotNull]
    protected virtual EvaluationContext Clone() => (EvaluationContext) MemberwiseClone();

    /// <summary>Throws where the options do not allow calling methods in the debuggee.</summary>
    public void AssertMethodEvaluationAllowed()
    {
      if (!Options.AllowTargetInvoke || !Options.AllowMethodEvaluation)
        throw new TargetInvokeDisabledException();
    }
  }

  public static class EvaluationContextEx
  {
    /// <summary>A copy of the context whose options are a modified copy of its own.</summary>
    [NotNull]
    public static TContext WithModifiedOptions<TContext>([NotNull] this TContext context, [NotNull] Action<IEvaluationOptions> modify)
      where TContext : EvaluationContext
    {
      var options = context.Options.Clone();
      modify(options);
      return (TContext) context.WithOptions(options);
    }

    public static TContext WithAllowedInvokes<TContext>([NotNull] this TContext context) where TContext : EvaluationContext =>
      context.WithModifiedOptions(options =>
      {
        options.AllowTargetInvoke = true;
        options.AllowMethodEvaluation = true;
      });

    public static TContext WithAllowedCrossThreadDependency<TContext>([NotNull] this TContext context, bool allow) where TContext : EvaluationContext =>
      context.WithModifiedOptions(options => options.AllowInvokeWithCrossThreadDependency = allow);

    public static TContext WithTimeout<TContext>([NotNull] this TContext context, int timeout) where TContext : EvaluationContext =>
      context.WithModifiedOptions(options => options.EvaluationTimeout = timeout);

    public static TContext WithFormatSpecifiers<TContext>([NotNull] this TContext context, [NotNull] IEnumerable<string> formatSpecifiers)
      where TContext : EvaluationContext =>
      context.WithModifiedOptions(options => options.FormatSpecifiers = formatSpecifiers.ToArray());
  }
}
