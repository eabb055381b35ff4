/*
 * Picks the expression evaluator to use for a given evaluation context.
 */
using JetBrains.Util;

namespace Mono.Debugging.Evaluation
{
    public interface IExpressionEvaluators<TContext, TType, TValue>
        where TContext : EvaluationContext where TType : class where TValue : class
    {
        IExpressionEvaluator<TContext, TType, TValue> GetEvaluator(TContext context);
    }
}
