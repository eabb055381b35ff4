/*
 * Exposes an operation's underlying Task and its description, and lets it be aborted.
 */
using JetBrains.Util;

using System.Threading.Tasks;

namespace Mono.Debugging.Evaluation
{
    public interface IAsyncOperationBase
    {
        Task RawTask { get; }

        string Description { get; }
        
        void Abort();
    }
}
