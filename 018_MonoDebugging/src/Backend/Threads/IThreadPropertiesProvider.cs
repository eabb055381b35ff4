/*
 * Reads the id and name of a backend thread and builds a call stack for its wrapped form.
 */
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Backend.Threads
{
  public interface IThreadPropertiesProvider<in TThread>
  {
    long GetId(TThread thread);
    string GetName(TThread thread);
    ICallStack GetCallStack(IThread<TThread> thread);
  }
}
