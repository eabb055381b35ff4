using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Mono.Debugging.Evaluation.TreeVisitor.LambdaCompilation
{
    using Microsoft.CodeAnalysis.CSharp.Syntax;

    /// <summary>
    /// Lambda Compiler for InvocationExpressions (e.g. MethodCalls) that contain LambdaExpressions as Arguments
    /// </summary>
    /// <typeparam name="TContext"></typeparam>
    /// <typeparam name="TType"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    internal class InvocationExpressionLambdaCompiler<TContext, TType, TValue> : LambdaCompiler<TContext, TType, TValue>
        where TContext : EvaluationContext
        where TType : class
        where TValue : class
    {
        /// <summary>
        /// The lambda expressions.
        /// </summary>
        private List<LambdaExpressionSyntax> lambdaExpressions;
        /// <summary>
        /// The invocation expression. e.g. A MethodCall
        /// </summary>
        private readonly InvocationExpressionSyntax invocationExpression;

        /// <summary>
        /// Gets the lambda expressions. lazy
        /// </summary>
        /// <value>The lambda expressions.</value>
        protected override List<LambdaExpressionSyntax> LambdaExpressions
        {
            get
            {
                if (lambdaExpressions != null)
                {
                    return lambdaExpressions;
                }

                // This is built once and cached. Non-lambda arguments are dropped, but the lambdas
                // keep their argument order, which the index calculation and the pairing rely on.
                return
                    lambdaExpressions =
                        invocationExpression.ArgumentList.Arguments.Select(syntax => ExpressionHelper.AsLambda(syntax.Expression))
                            .Where(x => x != null)
                            .ToList();
            }
        }

        /// <summary>
        /// Gets the return type for lambda method.
        /// </summary>
        /// <value>The return type for lambda method.</value>
        protected override string ReturnTypeForLambdaMethod
        {
            // The body is a bare call statement with no return, so void compiles whatever the
            // invoked method returns.
            get { return "void"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvocationExpressionLambdaCompiler{TContext,TType,TValue}"/> class.
        /// </summary>
        /// <param name="adapter">The ObjectValueAdaptor.</param>
        /// <param name="ctx">The Context.</param>
        /// <param name="visitor">The ExpressionEvalutatorVisitor to Visit (e.g. for Parameters or similar)</param>
        /// <param name="invocationExpression">The invocation expression (e.g. Outer Syntax for something like Test.Call(a => a + 2))</param>
        /// <exception cref="System.ArgumentNullException">invocationExpression</exception>
        public InvocationExpressionLambdaCompiler(IObjectValueAdaptor<TContext, TType, TValue> adapter, TContext ctx, NRefactoryExpressionEvaluatorVisitor<TContext, TType, TValue> visitor, InvocationExpressionSyntax invocationExpression)
            : base(adapter, ctx, visitor)
        {
            if (invocationExpression == null)
            {
                throw new ArgumentNullException();
            }

            this.invocationExpression = invocationExpression;
        }

        /// <summary>
        /// Compiles the specified adapter.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <param name="ctx">The CTX.</param>
        /// <param name="visitor">The visitor.</param>
        /// <param name="invocationExpression">The invocation expression.</param>
        /// <returns>A Compiler Result</returns>
        public static CompilationResult<TContext, TType, TValue> Compile(IObjectValueAdaptor<TContext, TType, TValue> adapter, TContext ctx, NRefactoryExpressionEvaluatorVisitor<TContext, TType, TValue> visitor, InvocationExpressionSyntax invocationExpression)
        {
            var compiler = new InvocationExpressionLambdaCompiler<TContext, TType, TValue>(adapter, ctx, visitor, invocationExpression);
            return compiler.Compile();
        }

        /// <summary>
        /// Generates code for lambda method.
        /// This generates a Call to something like an MethodCall, where the Arguments that are Lambdas will be called with some default values. (e.g. Foo(a => a + 1) will be compiled to a => Foo(default(int) => default(int) + 1); )
        /// This Code will return VOID
        /// This is only done to register any lambdaExpressions inside the Arguments, the generated Code will never be called.
        /// </summary>
        /// <param name="builder">The string builder for the generated code</param>
        protected override void GenerateBodyForLambdaMethod(StringBuilder builder)
        {
            // The member reference and the argument list are concatenated into one call
            // expression, so this order is required.
            GenerateMemberReference(builder);
            GenerateArguments(builder);
        }

        /// <summary>
        /// Gets the lambdas.
        /// </summary>
        /// <param name="compilation">The compilation.</param>
        /// <returns>A dictionairy with the lambdas</returns>
        protected override Dictionary<LambdaExpressionSyntax, ValueReference<TContext, TType, TValue>> GetLambdas(Compilation compilation)
        {
            // The indices must be calculated first. That step fills the lambda cache and throws
            // for closures in nested lambdas before any value in the debugged process is created.
            var lambdaIndices = CalculateLambdaIndices();
            return GetLambdas(lambdaIndices);
        }

        /// <summary>
        /// Gets the lambdas.
        /// </summary>
        /// <param name="lambdaIndices">The lambda indices.</param>
        /// <returns>A dictionairy with the lambdas</returns>
        private Dictionary<LambdaExpressionSyntax, ValueReference<TContext, TType, TValue>> GetLambdas(int[] lambdaIndices)
        {
            var result = new Dictionary<LambdaExpressionSyntax, ValueReference<TContext, TType, TValue>>();

            for (int i = 0; i < lambdaIndices.Length; i++)
            {
                // The i-th lambda argument is paired with the compiled lambda at its starting
                // index, not with the nested lambdas that follow that index.
                var lambda = LambdaHelper.GetLambda(lambdaIndices[i]);

                var lambdaValueRef = LiteralValueReference.CreateTargetObjectLiteral(Adapter, Ctx, "lambda", lambda);
                // This reads the field rather than the property. That only works because
                // CalculateLambdaIndices has already filled the cache through LambdaExpressions.
                result.Add(lambdaExpressions[i], lambdaValueRef);
            }
            return result;
        }

        /// <summary>
        /// Calculates the lambda indices.
        /// Each Argument that is a Lambda is represented by as Many lambdas as it contains (e.g. Test.Inc(a => a + 2) is represented by 2 lambdas, the x => xxx and a => xxx);
        /// This method calculates the Starting Indices for the lambdas (e.g. a is 0, x is 1)
        /// </summary>
        /// <returns>A List of Indices</returns>
        /// <exception cref="EvaluatorException">Closures in Nested lambdas are not supported</exception>
        private int[] CalculateLambdaIndices()
        {
            var lambdaIndices = new int[LambdaExpressions.Count];
            var currentIndex = 0;
            for (int i = 0; i < lambdaIndices.Length; i++)
            {
                lambdaIndices[i] = currentIndex;
                // Each lambda argument takes one slot for itself plus one for every lambda nested
                // inside it, so the next argument starts after all of them. With two arguments
                // where the first holds one nested lambda, the indices are 0 and 2.
                currentIndex += ExpressionHelper.GetNestedLambdaCount(lambdaExpressions[i]) + 1;
                // The closure check runs only when the call has more than one lambda argument. A
                // single lambda argument is never checked here, even if it has nested lambdas.
                if (lambdaExpressions.Count > 1)
                {
                    var nestedLambdas = ExpressionHelper.GetNestedLambdas(lambdaExpressions[i]);

                    foreach (var nestedLambda in nestedLambdas)
                    {
                        var parameterNames = ExpressionHelper.GetParameterNames(nestedLambda);

                        var identifierList = nestedLambda.DescendantNodes(node => node.Kind() == SyntaxKind.IdentifierToken).OfType<IdentifierNameSyntax>().Select(x => x.Identifier.Text).ToList();

                        // Any collected identifier that is not one of the nested lambda's own
                        // parameters is treated as a captured variable. This is a name-only
                        // comparison, so any other name counts too.
                        var nonLocalVariableCount = identifierList.Count(x => !parameterNames.Contains(x));

                        // check if a identifier (variable) is not a parameter
                        if (nonLocalVariableCount > 0)
                        {
                            throw new EvaluatorException("Closures in Nested lambdas are not supported");
                        }
                    }
                }
            }

            return lambdaIndices;
        }

        /// <summary>
        /// Generates code for the member reference for the invocation method. (e.g. Test.Call(()=>123))
        /// </summary>
        /// <param name="builder">The string builder.</param>
        /// <exception cref="Mono.Debugging.Evaluation.TreeVisitor.LambdaCompilation.NotSupportedExpressionException">MethodExpression</exception>
        private void GenerateMemberReference(StringBuilder builder)
        {
            TType targetType;
            string targetMethodName;
            bool isTypeReference = false;

            //If the Expression is a MemberAccess (e.g. Test.Call(()=>123)) we generate the Type from the VariableReference and the MemberName e.g. default(Test).Call
            if (invocationExpression.Expression is MemberAccessExpressionSyntax)
            {
                var expression = (MemberAccessExpressionSyntax)invocationExpression.Expression;
                var memberTarget = expression.Expression.AcceptVisitorIfNeeded<TContext, TType, TValue>(Visitor);
                if (memberTarget is TypeValueReference<TContext, TType, TValue>)
                {
                    isTypeReference = true;
                }
                targetType = memberTarget.Type;
                targetMethodName = expression.Name.Identifier.ValueText;
            }
                //If the Expression is a IdentifierName (e.g. Call(()=>123)) we generate the Type from the current object binding and the MemberName e.g. default(ConsoleApplications.Dbg.Tests.TestBase).Call
            else if (invocationExpression.Expression.Kind() == SyntaxKind.IdentifierName)
            {
                var expression = (IdentifierNameSyntax)invocationExpression.Expression;
                // A bare method name is resolved against the type enclosing the current frame.
                targetType = Adapter.GetEnclosingType(Ctx);
                targetMethodName = expression.Identifier.Text;
            }
            else
            {
                // Only Member.Name(...) and Name(...) call forms are handled. Any other form of
                // invoked expression is rejected here.
                throw new NotSupportedExpressionException();
            }

            var ns = GetCSharpTypeName(targetType);

            // a type reference is used as it is, any other target is replaced by a default value e.g. default(Test).Call
            builder.AppendFormat(isTypeReference ? "{0}" : "default({0})", ns);
            builder.AppendFormat(".{0}", targetMethodName);
        }

        /// <summary>
        /// Generates code for the arguments of the current invocation and pushes parentheses to the stringbuilder. (e.g. default(Test).Call(default(long), default(long)))
        /// Invocations that are lambdas are appended raw since the parameters are already defined for us, since we need all lambdas to have the same parameters
        /// </summary>
        /// <param name="builder">The string builder.</param>
        private void GenerateArguments(StringBuilder builder)
        {
            builder.Append('(');
            // first becomes true after the first argument, so a comma goes before every later
            // argument and never before the first.
            bool first = false;
            foreach (var argument in invocationExpression.ArgumentList.Arguments)
            {
                if (first)
                {
                    builder.Append(',');
                }

                first = true;

                //If the argument is a Lambda we can just append it, since the expression was already adapted
                if (ExpressionHelper.IsLambda(argument.Expression))
                {
                    // The whole argument syntax is appended as it is.
                    builder.Append(argument);
                }
                else
                {
                    // Append a default call to an parameter that isn't a lambda e.g. Call(a => a + 2, 2) => Call(default(int) => default(int) + 2, default(int))
                    var expressionValueReference = argument.Expression.AcceptVisitorIfNeeded<TContext, TType, TValue>(Visitor);
                    var expressionTypeName = GetCSharpTypeName(expressionValueReference.Type);
                    builder.AppendFormat("default({0})", expressionTypeName);
                }
            }
            // The closing parenthesis and semicolon turn the call into the single statement of the
            // void body.
            builder.Append(");\n");
        }
    }
}
