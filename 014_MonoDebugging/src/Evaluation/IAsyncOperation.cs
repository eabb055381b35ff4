/*
 * Operation started by BeginInvoke that can be aborted, and whose completion can be awaited with a
 * timeout.
 */
using JetBrains.Util;

namespace Mono.Debugging.Evaluation
{
    public interface IAsyncOperation
    {
        void BeginInvoke();

        void Abort();

        bool WaitForCompleted(int timeout);
    }
}
