using System.Collections.Generic;
using JetBrains.Annotations;

namespace Mono.Debugging.Evaluation
{
  /// <summary>
  /// An expression evaluator: evaluates expressions in a context and the display strings of types. The session takes
  /// the applicable evaluator with the highest priority.
  /// </summary>
  public abstract class ExpressionEvaluatorBase<TContext, TType, TValue> : IExpressionEvaluator<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    private readonly Dictionary<string, ValueReference<TContext, TType, TValue>> myUserVariables = new Dictionary<string, ValueReference<TContext, TType, TValue>>();

    protected ExpressionEvaluatorBase([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter)
    {
      Adapter = adapter;
    }

    [NotNull] protected IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; }

    public abstract int Priority { get; }

    public abstract bool IsApplicable(TContext context);

    public ValueReference<TContext, TType, TValue> Evaluate(TContext ctx, string exp) => Evaluate(ctx, exp, null);

    public abstract ValueReference<TContext, TType, TValue> Evaluate(TContext ctx, string exp, TType expectedType);

    /// <summary>The value of a [DebuggerDisplay] string for the object: the string with each {expression} evaluated.</summary>
    public abstract string EvaluateDisplayString(TContext ctx, TValue thisObj, string exp);

    public void AddUserVariable(string variable, ValueReference<TContext, TType, TValue> valueReference) => myUserVariables[variable] = valueReference;

    public void RemoveUserVariable(string variable) => myUserVariables.Remove(variable);

    [CanBeNull]
    protected ValueReference<TContext, TType, TValue> GetUserVariable([NotNull] string variable) =>
      myUserVariables.TryGetValue(variable, out var reference) ? reference : null;
  }

  /// <summary>
  /// Splits a [DebuggerDisplay] string into text and {expression} parts: "Count = {Count}" evaluates Count. Braces are
  /// escaped by a backslash; a format specifier after a comma (",nq") is dropped from the expression.
  /// </summary>
  public static class DebuggerDisplayUtil
  {
    /// <summary>Throws FormatException for an unbalanced brace.</summary>
    public static string EvaluateDisplayString([NotNull] string displayString, [NotNull] System.Func<string, string> evaluate)
    {
      var result = new System.Text.StringBuilder();
      var i = 0;
      while (i < displayString.Length)
      {
        var c = displayString[i];
        if (c == '\\' && i + 1 < displayString.Length && (displayString[i + 1] == '{' || displayString[i + 1] == '}'))
        {
          result.Append(displayString[i + 1]);
          i += 2;
          continue;
        }
        if (c == '}')
          throw new System.FormatException($"Unexpected '}}' at {i}");
        if (c != '{')
        {
          result.Append(c);
          i++;
          continue;
        }

        var depth = 1;
        var start = i + 1;
        var end = start;
        for (; end < displayString.Length && depth > 0; end++)
        {
          if (displayString[end] == '{') depth++;
          else if (displayString[end] == '}') depth--;
        }
        if (depth != 0)
          throw new System.FormatException($"No closing '}}' for '{{' at {i}");
        var expression = displayString.Substring(start, end - 1 - start);
        var formatIndex = expression.LastIndexOf(',');
        if (formatIndex > 0 && System.Text.RegularExpressions.Regex.IsMatch(expression.Substring(formatIndex + 1).Trim(), "^[a-z]+$"))
          expression = expression.Substring(0, formatIndex);
        result.Append(evaluate(expression.Trim()));
        i = end;
      }
      return result.ToString();
    }
  }

  /// <summary>Finds the method a call by name means, for the argument types given.</summary>
  public interface IDebuggerMethodResolver<in TContext, TType>
    where TContext : EvaluationContext
  {
    /// <summary>The outcome of overload resolution among the type's methods (static or instance) with that name.</summary>
    [NotNull]
    OverloadResolution.IResolutionResult ResolveMethod([NotNull] TContext ctx, [NotNull] TType type, [NotNull] string methodName,
      [NotNull] TType[] typeArguments, [NotNull] TType[] argumentTypes, bool isStatic);
  }
}
