using Mono.Debugging.Client.AppDomainsInfo;
using System.Collections.Generic;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
    /// <summary>
    /// Defines contract for retrieval a reference to Roslyn metadata that should
    /// be asserted in an compiled assembly for the compilation to take place.
    ///
    /// A reference of type <see cref="MetadataReferenceForRoslyn"/> is a wrapper
    /// on either a <see cref="MetadataFile"/> instance, a stream of bytes of a DLL file
    /// or <see cref="Microsoft.CodeAnalysis.PortableExecutableReference"/> instance.
    /// </summary>
    /// <typeparam name="TContext">
    /// Evaluation context type
    /// </typeparam>
    /// <remarks>
    /// Strictly speaking, instances of this interface need no type parameters and could work against
    /// a concrete implementation of the evaluation context type. But such type of state could
    /// be associated to state of the current evaluation context, supposedly to debuggee process,
    /// or even just to a thread and a frame, which are passed on per evaluation context basis
    /// via <see cref="IDebuggerSessionBackend{TType,TValue}"/> / <see cref="IDebuggeeAdapterBackend{TContext,TValue}"/> .
    /// </remarks>
    public interface IRoslynReferencesProvider<in TContext>
        where TContext : EvaluationContext
    {
        /// <summary>
        /// Returns a collection of references to metadata of DLLs that should be asserted
        /// via Roslyn into a compiled assembly for the compilation to take place.
        /// </summary>
        IReadOnlyCollection<MetadataReferenceForRoslyn> GetReferences(TContext context);
    }
}
