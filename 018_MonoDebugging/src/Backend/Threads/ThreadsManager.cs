using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Backend.Threads
{
  /// <summary>
  /// The debuggee's threads, wrapped once per thread id. The list is read from the back end again each time the
  /// debuggee ran (the session's time stamp changed).
  /// </summary>
  public abstract class ThreadsManager<TThread> : IThreadsManager<TThread>
  {
    private readonly IThreadPropertiesProvider<TThread> myPropertiesProvider;
    private readonly ConcurrentDictionary<long, DebuggerThread> myThreads = new ConcurrentDictionary<long, DebuggerThread>();
    private readonly TimestampedValue<IReadOnlyList<IThread<TThread>>> myThreadList;
    private IThread<TThread> myActiveThread;

    protected ThreadsManager([NotNull] IThreadPropertiesProvider<TThread> propertiesProvider, [NotNull] IDebuggerSessionInternal session)
    {
      myPropertiesProvider = propertiesProvider;
      Session = session;
      myThreadList = session.CreateTimestampedValue(() => (IReadOnlyList<IThread<TThread>>) GetEngineThreads().Select(GetThread).ToList());
    }

    protected IDebuggerSessionInternal Session { get; }

    /// <summary>The back end's threads as they are now.</summary>
    [NotNull] protected abstract IReadOnlyList<TThread> GetEngineThreads();

    public IThread<TThread> GetThread(TThread thread)
    {
      var id = myPropertiesProvider.GetId(thread);
      var wrapper = myThreads.GetOrAdd(id, _ => new DebuggerThread(this, thread, id));
      // A new runtime object for the same thread id replaces the old one (its frames belong to the new object).
      if (!ReferenceEquals(wrapper.Thread, thread) && !Equals(wrapper.Thread, thread))
        myThreads[id] = wrapper = new DebuggerThread(this, thread, id);
      return wrapper;
    }

    public IReadOnlyList<IThread<TThread>> Threads => myThreadList.Value;
    IReadOnlyList<Client.Threads.IThread> IThreadsManager.Threads => Threads;

    public IThread<TThread> GetThreadById(long id) =>
      Threads.FirstOrDefault(x => x.Id == id) ?? (myThreads.TryGetValue(id, out var known) ? known : null);

    Client.Threads.IThread IThreadsManager.GetThreadById(long id) => GetThreadById(id);

    public IThread<TThread> ActiveThread => myActiveThread;
    Client.Threads.IThread IThreadsManager.ActiveThread => ActiveThread;

    public void SetActiveThread(long id) => myActiveThread = GetThreadById(id);
    public void SetActiveThread(IThread<TThread> thread) => myActiveThread = thread;
    public void SetActiveThread(TThread thread) => myActiveThread = thread == null ? null : GetThread(thread);

    /// <summary>Forgets the wrappers (the debuggee exited or the threads are read anew).</summary>
    public void Clear()
    {
      myThreads.Clear();
      myActiveThread = null;
    }

    private sealed class DebuggerThread : IThread<TThread>
    {
      private readonly ThreadsManager<TThread> myOwner;
      private readonly Lazy<ICallStack> myCallStack;

      public DebuggerThread(ThreadsManager<TThread> owner, TThread thread, long id)
      {
        myOwner = owner;
        Thread = thread;
        Id = id;
        myCallStack = new Lazy<ICallStack>(() => owner.myPropertiesProvider.GetCallStack(this));
      }

      public TThread Thread { get; }
      public long Id { get; }
      public string Name => myOwner.myPropertiesProvider.GetName(Thread);
      public ICallStack CallStack => myCallStack.Value;

      public override string ToString() => $"Thread {Id} ({Name})";
    }
  }
}
