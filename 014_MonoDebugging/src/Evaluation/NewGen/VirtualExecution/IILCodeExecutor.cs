using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;


namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
    /// <summary>
    /// Defines contract to execute a <see cref="System.Reflection.MethodBodyBlock"/> against
    /// the current execution environment <typeparamref name="TContext"/> and supply <typeparamref name="TValue"/> as the resulting value
    /// of the execution result.
    /// </summary>
    /// <typeparam name="TContext">
    /// Current execution environment
    /// </typeparam>
    /// <typeparam name="TValue">
    /// Type of resulting value returned by the executor
    /// </typeparam>
    public interface IILCodeExecutor<in TContext, out TValue>
        where TContext : EvaluationContext
        where TValue : class
    {
        /// <summary>
        /// Executes method body and returns its result.
        /// </summary>
        /// <param name="ctx">
        /// Debugging execution context
        /// </param>
        /// <param name="methodExecutionData">
        /// Block of code to execute
        /// </param>
        /// <returns>
        /// Result of the code block.
        /// </returns>
        /// <exception cref="ExecutionException">
        /// Thrown if a specified code block <paramref name="methodExecutionData"/> contains an error while executing.
        /// </exception>
        [CanBeNull]
        TValue ExecuteMethod(TContext ctx,
            MethodExecutionData methodExecutionData);
    }
}
