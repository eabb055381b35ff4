/*
 * Pairs an expression's text with the import list to evaluate it under.
 */
using JetBrains.Annotations;

namespace Mono.Debugging.Client
{
  public class EvaluationExpression
  {
    public EvaluationExpression([NotNull] string expression, [NotNull] string[] importsList)
    {
      Expression = expression;
      ImportsList = importsList;
    }


    public string Expression { get; }

    public string[] ImportsList { get; }
  }
}
