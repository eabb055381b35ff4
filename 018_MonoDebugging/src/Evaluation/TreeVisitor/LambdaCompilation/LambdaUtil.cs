/*
 * Holds the prefix used when naming assemblies built for lambda evaluation.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Mono.Debugging.Evaluation.TreeVisitor.LambdaCompilation
{
    public class LambdaUtil
    {
        public const string LambdaAssemblyNamePrefix = "LambdaEvaluation-";
    }
}
