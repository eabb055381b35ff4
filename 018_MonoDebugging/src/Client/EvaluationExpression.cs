/*
 * Immutable pair holding an expression's text and the imports list it is evaluated with; both must
 * be non-null.
 */
using JetBrains.Annotations;

namespace Mono.Debugging.Client
{
  public class EvaluationExpression
  {
    [NotNull]
    public string Expression { get; }
    [NotNull]
    public string[] ImportsList { get; }

    public EvaluationExpression([NotNull] string expression, [NotNull] string[] importsList)
    {
      Expression = expression;
      ImportsList = importsList;
    }
  }
}
