using JetBrains.Annotations;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Client.Threads
{
  /// <summary>
  /// A thread of the debuggee, by id and name, with its call stack.
  /// </summary>
  public interface IThread
  {
    long Id { get; }
    [CanBeNull] string Name { get; }
    [NotNull] ICallStack CallStack { get; }
  }
}
