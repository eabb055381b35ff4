/*
 * Outcome of compiling lambdas: either a list of error messages or a map from each lambda's syntax
 * node to the value reference computed for it, with the constructor used setting HasErrors.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Mono.Debugging.Evaluation.TreeVisitor.LambdaCompilation
{
    public class CompilationResult<TContext, TType, TValue> where TContext : EvaluationContext
                                                                            where TType : class
                                                                            where TValue : class
    {
        public bool HasErrors { get; private set; }
        
        /// <summary>
        /// Set only by the error constructor; null on success.
        /// </summary>
        public readonly string[] Errors;

        /// <summary>
        /// Set only by the success constructor; null when there are errors.
        /// </summary>
        public readonly Dictionary<LambdaExpressionSyntax, ValueReference<TContext, TType, TValue>> CalculatedLambdas;

        public CompilationResult(string[] errors)
        {
            Errors = errors;
            HasErrors = true;
        }

        public CompilationResult(Dictionary<LambdaExpressionSyntax, ValueReference<TContext, TType, TValue>> calculatedLambdas)
        {
            HasErrors = false;
            CalculatedLambdas = calculatedLambdas;
        }
    }
}
