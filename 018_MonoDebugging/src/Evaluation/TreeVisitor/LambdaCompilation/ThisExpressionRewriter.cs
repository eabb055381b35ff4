/*
 * Roslyn syntax rewriter that replaces every `this` expression with an identifier of the given
 * name, so code referring to the current object can use a named variable instead.
 */
using System;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Mono.Debugging.Evaluation.TreeVisitor.LambdaCompilation
{
    public class ThisExpressionRewriter : CSharpSyntaxRewriter
    {
        /// <summary>
        /// Structured trivia is not visited, so `this` inside such trivia is left unchanged.
        /// </summary>
        public ThisExpressionRewriter(string identifierName) : base(visitIntoStructuredTrivia: false)
        {
            // An empty name is rejected too, with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(identifierName))
            {
                throw new ArgumentNullException();
            }
            
            name = identifierName;
        }

        private readonly string name;

        public override SyntaxNode VisitThisExpression(ThisExpressionSyntax node)
        {
            return SyntaxFactory.IdentifierName(name);
        }
    }
}
