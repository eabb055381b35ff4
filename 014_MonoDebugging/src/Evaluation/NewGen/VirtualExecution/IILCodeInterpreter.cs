using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;


namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
    /// <summary>
    /// Defines contract to execute a <see cref="IMethodBody"/> against
    /// the current execution environment <typeparamref name="TValue"/> and supply <typeparamref name="TValue"/> as the resulting value
    /// of the execution result.
    /// </summary>
    /// <typeparam name="TValue">
    /// Type of resulting value returned by the executor
    /// </typeparam>
    public interface IILCodeInterpreter<out TValue>
    {
        /// <summary>
        /// Executes method body and returns its result.
        /// </summary>
        /// <param name="metadataMethod">
        /// Method metadata representation of the method being executed
        /// </param>
        /// <param name="methodBody">
        /// Block of code to execute
        /// </param>
        /// <returns>
        /// Result of the code block.
        /// </returns>
        [CanBeNull]
        TValue ExecuteMethod(IMetadataMethod metadataMethod, IMethodBody methodBody);
    }
}
