/*
 * Supplies the id and display name of soft-debugger threads, choosing by runtime protocol version.
 */
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.Threads;

namespace Mono.Debugging.Soft.Threads
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftThreadPropertiesProvider : ThreadPropertiesProviderBase<ThreadMirror, StackFrame>
  {
    public override long GetId(ThreadMirror thread)
    {
      // From 2.15 on the TID is used; older runtimes give ThreadId.
      return thread.VirtualMachine.Version.AtLeast(2, 15) ? thread.TID : thread.ThreadId;
    }

    public override string GetName(ThreadMirror thread)
    {
      var result = thread.Name;
      if (!string.IsNullOrEmpty(result))
        return result;

      // An unnamed pool thread is named "<Thread Pool>"; a non-pool unnamed thread keeps its empty
      // or null name.
      try
      {
        if (thread.IsThreadPoolThread)
          return "<Thread Pool>";
      }
      catch
      {
        // If the pool query fails, runtimes from 2.2 on rethrow, while older ones fall back to
        // "<Thread>".
        if (thread.VirtualMachine.Version.AtLeast(2, 2))
          throw;
        return "<Thread>";
      }
      return result;
    }
  }
}
