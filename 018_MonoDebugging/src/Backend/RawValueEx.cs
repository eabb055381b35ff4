using JetBrains.Annotations;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Backend
{
  public static class RawValueEx
  {
    /// <summary>The value as the adaptor presents it raw, with no hierarchical source.</summary>
    [NotNull]
    public static IRawValue<TValue> ToRawValue<TContext, TType, TValue>([NotNull] this TValue value,
      [NotNull] IObjectValueAdaptor<TContext, TType, TValue> adaptor, [NotNull] TContext ctx)
      where TContext : EvaluationContext where TType : class where TValue : class =>
      adaptor.ToRawValue(ctx, null, value);

    /// <summary>The text of a raw string value; null for a null or non-string value.</summary>
    [CanBeNull]
    public static string TryToString([CanBeNull] this IRawValue value) =>
      value == null || value.IsNull ? null : (value as IRawValueString)?.Value;
  }
}
