/*
 * Lets callers cancel an evaluation's asynchronous operations.
 */
using JetBrains.Util;

namespace Mono.Debugging.Evaluation
{
    public interface IEvaluationController
    {
        void CancelAsyncOperations();
    }
}
