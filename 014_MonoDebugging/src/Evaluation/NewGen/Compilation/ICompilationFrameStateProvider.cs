namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
    /// <summary>
    /// Represents contract for retrieval a <see cref="FrameStateForCompilation"/> instance for
    /// current evaluation context.
    /// </summary>
    /// <typeparam name="TContext">
    /// Evaluation context type
    /// </typeparam>
    /// <remarks>
    /// Strictly speaking, instances of this interface need no type parameters and could work against
    /// a concrete implementation of the evaluation context type. But such type of state could
    /// be associated to state of the current evaluation context, supposedly to debuggee process,
    /// or even just to a thread and a frame, which are passed on per evaluation context basis
    /// via <see cref="IDebuggerSessionBackend{TType,TValue}"/> / <see cref="IDebuggeeAdapterBackend{TContext,TValue}"/>.
    /// </remarks>
    public interface ICompilationFrameStateProvider<in TContext>
        where TContext : EvaluationContext
    {
        /// <summary>
        /// Frame state passed to the compiler's CanCompile and CompileExpression, so fetch it
        /// before compiling in ctx.
        /// </summary>
        FrameStateForCompilation GetFrameState(TContext ctx);
    }
}
