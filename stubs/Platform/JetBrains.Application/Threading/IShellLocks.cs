// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IShellLocks, ShellLocks,
// ThreadUnsafeAttribute): the main thread and the read lock. Plain: there is no message loop here, so work for the
// main thread runs at once, under the one lock that stands for both.
using System;
using System.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  public interface IShellLocks : IThreading
  {
    new ITaskHost Tasks { get; }

    ContentModelLocks ContentModelLocks { get; }

    void AssertMainThread();

    IDisposable UsingReadLock();

    void ExecuteOrQueue(Lifetime lifetime, string name, Action action);

    void Queue(string name, Action action);

    void QueueReadLock(string name, Action action);
  }

  public class ShellLocks : IShellLocks, IThreading
  {
    private readonly object myLock = new object();

    public ITaskHost Tasks { get; } = new TaskHost();
    public JetBrains.Threading.ReentrancyGuard ReentrancyGuard { get; } = new JetBrains.Threading.ReentrancyGuard();

    public GroupingEventHosts GroupingEvents => new GroupingEventHosts(this);

    public ContentModelLocks ContentModelLocks { get; } = new ContentModelLocks();

    public ThreadingDispatcher Dispatcher => ThreadingDispatcher.Instance;

    public void AssertMainThread()
    {
    }

    public IDisposable UsingReadLock()
    {
      Monitor.Enter(myLock);
      return new Cookie(() => Monitor.Exit(myLock));
    }

    /// <summary>Runs the action now, under the lock, if the lifetime lives.</summary>
    public void ExecuteOrQueue(Lifetime lifetime, string name, Action action)
    {
      if (!lifetime.IsAlive) return;
      lock (myLock)
        action();
    }

    public void Queue(string name, Action action) => ExecuteOrQueue(Lifetime.Eternal, name, action);

    public void QueueReadLock(string name, Action action) => ExecuteOrQueue(Lifetime.Eternal, name, action);

    private sealed class Cookie : IDisposable
    {
      private Action myRelease;

      public Cookie(Action release)
      {
        myRelease = release;
      }

      public void Dispose()
      {
        Interlocked.Exchange(ref myRelease, null)?.Invoke();
      }
    }
  }

  /// <summary>Marks a type whose instances must be used from one thread.</summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
  public sealed class ThreadUnsafeAttribute : Attribute
  {
  }
}
