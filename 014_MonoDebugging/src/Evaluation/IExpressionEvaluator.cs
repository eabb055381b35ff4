/*
 * Evaluates expression strings in a context into value references. Priority and IsApplicable
 * describe when an evaluator fits a context, and user variables can be registered or removed by
 * name.
 */
using JetBrains.Annotations;
using JetBrains.Util;

namespace Mono.Debugging.Evaluation
{
    public interface IExpressionEvaluator<TContext, TType, TValue> where TContext : EvaluationContext where TType : class where TValue : class
    {
        int Priority { get; }

        bool IsApplicable(TContext context);

        ValueReference<TContext, TType, TValue> Evaluate(TContext ctx, string exp);

        /// <summary>
        /// expectedType may be null.
        /// </summary>
        ValueReference<TContext, TType, TValue> Evaluate(TContext ctx, string exp,
            [CanBeNull] TType expectedType);
        
        void AddUserVariable(string variable, ValueReference<TContext, TType, TValue> valueReference);
        
        void RemoveUserVariable(string variable);
    }
}
