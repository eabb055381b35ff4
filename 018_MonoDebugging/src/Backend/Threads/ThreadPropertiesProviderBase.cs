using JetBrains.Annotations;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Backend.Threads
{
  /// <summary>
  /// A thread's id and name come from the back end; its call stack is built here from the session's frame
  /// enumerator and frame providers (injected).
  /// </summary>
  public abstract class ThreadPropertiesProviderBase<TThread, TFrame> : IThreadPropertiesProvider<TThread>
  {
    [Injected] public IDebuggerSessionInternal Session { get; set; }
    [Injected] public ICallStackEnumerator<TThread, TFrame> CallStackEnumerator { get; set; }
    [Injected] public IStackFramePropertiesProviders<TFrame> FramePropertiesProviders { get; set; }
    [Injected] public IStackFrameValuesProviders<TFrame> FrameValuesProviders { get; set; }
    [Injected] public IAsyncFramesProvider<TFrame> AsyncFramesProvider { get; set; }

    public abstract long GetId(TThread thread);
    public abstract string GetName(TThread thread);

    [NotNull]
    public virtual ICallStack GetCallStack(IThread<TThread> thread) =>
      new CallStack<TThread, TFrame>(thread, CallStackEnumerator, FramePropertiesProviders, FrameValuesProviders, AsyncFramesProvider, Session);
  }
}
