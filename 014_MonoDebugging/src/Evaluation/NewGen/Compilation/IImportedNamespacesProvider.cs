using System.Collections.Generic;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
    /// <summary>
    /// Defines contract for retrieval a collection of names of namespaces that all
    /// emitted source code of the compiled expression should import within its scope.
    ///
    /// These namespaces correspond to namespaces accessable from a user-perspective, i.e.
    /// a breakpoint set at a `using` directive using Microsoft.CodeAnalysis (DLL name)
    /// should yield a collection of namespaces as`System`,
    /// `Microsoft.CodeAnalysis`, `Microsoft.CodeAnalysis.FindSymbols`, etc.
    /// </summary>
    /// <typeparam name="TContext">
    /// Evauation context type
    /// </typeparam>
    /// <remarks>
    /// Strictly speaking, instances of this interface need no type parameters and could work against
    /// a concrete implementation of the evaluation context type. But such type of state could
    /// be associated to state of the current evaluation context, supposedly to debuggee process,
    /// or even just to a thread and a frame, which are passed on per evaluation context basis
    /// via <see cref="IDebuggerSessionBackend{TType,TValue}"/> / <see cref="IDebuggeeAdapterBackend{TContext,TValue}"/> .
    /// </remarks>
    public interface IImportedNamespacesProvider<in TContext>
        where TContext : EvaluationContext
    {
        /// <summary>
        /// Returns a collection of namespaces that should be asserted in an compiled assembly
        /// via usings or via other means.
        /// </summary>
        /// <remarks>
        /// In Roslyn, means of asserting namespaces in a compiled assembly could be by
        /// importing namespaces via usings or by supplying global imports in
        /// <see cref="Microsoft.CodeAnalysis.Scripting.ScriptOptions"/> for example.
        /// </remarks>
        IReadOnlyCollection<string> GetImports(TContext context);
    }
}
