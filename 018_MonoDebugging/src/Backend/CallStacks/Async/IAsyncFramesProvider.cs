/*
 * Contract that derives async stack frames from a list of physical frames and takes a token for
 * cancellation.
 */
using System.Collections.Generic;
using System.Threading;

namespace Mono.Debugging.Backend.CallStacks.Async
{
  public interface IAsyncFramesProvider<TFrame>
  {
    IEnumerable<AsyncStackFrame<TFrame>> GetAsyncFrames(IReadOnlyList<StackFrame<TFrame>> physicalFrames, CancellationToken cancellationToken);
  }
}
