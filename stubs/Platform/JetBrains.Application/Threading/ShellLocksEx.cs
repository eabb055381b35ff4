// Stand-in for the IDE platform's threading (JetBrains.Application.Threading: IThreading, ReentrancyGuard, grouping
// events, content-model locks, read-lock cookies, queued work). Plain, as ShellLocks: there is no message loop, so
// queued and delayed work runs at once under the one lock, and a grouping event passes each firing on at once.
using System;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Threading;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ReentrancyGuard ReentrancyGuard { get; }
    GroupingEvents GroupingEvents { get; }
    ContentModelLocks ContentModelLocks { get; }
    JetDispatcher Dispatcher { get; }
  }

  public class ReentrancyGuard
  {
    public void AssertGuarded()
    {
    }
  }

  public class ContentModelLocks
  {
    public bool IsWriteLockRequested => false;
  }

  /// <summary>The grouping events of each thread kind.</summary>
  public class GroupingEvents
  {
    public GroupingEventHost this[Rgc guard] => new GroupingEventHost();
  }

  public class GroupingEventHost
  {
    public GroupingEvent CreateEvent(Lifetime lifetime, string name, TimeSpan interval, Action action) =>
      new GroupingEvent(lifetime, name, action) {Interval = interval};
  }

  public static class ShellLocksEx
  {
    public static void AssertReadAccessAllowed(this IShellLocks locks)
    {
    }

    public static void ExecuteOrQueueReadLock(this IShellLocks locks, Lifetime lifetime, string name, Action action) =>
      locks.ExecuteOrQueue(lifetime, name, action);

    public static void ExecuteOrQueueReadLock(this IShellLocks locks, string name, Action action) =>
      locks.ExecuteOrQueue(Lifetime.Eternal, name, action);

    public static void ExecuteOrQueueReadLockEx(this IShellLocks locks, Lifetime lifetime, string name, Action action) =>
      locks.ExecuteOrQueue(lifetime, name, action);

    public static void ExecuteOrQueue(this IShellLocks locks, string name, Action action) =>
      locks.ExecuteOrQueue(Lifetime.Eternal, name, action);

    public static void ExecuteOrQueueReadLockEx(this IShellLocks locks, string name, Action action) =>
      locks.ExecuteOrQueue(Lifetime.Eternal, name, action);

    public static void ExecuteOrQueueEx(this IShellLocks locks, Lifetime lifetime, string name, Action action) =>
      locks.ExecuteOrQueue(lifetime, name, action);

    /// <summary>Runs the action now: no time passes here.</summary>
    public static void QueueAt(this IShellLocks locks, Lifetime lifetime, string name, TimeSpan delay, Action action) =>
      locks.ExecuteOrQueue(lifetime, name, action);

    public static void ExecuteWithWriteLock(this IShellLocks locks, Action action)
    {
      using (locks.UsingReadLock())
        action();
    }
  }

  /// <summary>A read lock taken for a while, if it can be had.</summary>
  public sealed class TryReadLockCookie : IDisposable
  {
    private readonly IDisposable myLock;

    private TryReadLockCookie(IDisposable @lock)
    {
      myLock = @lock;
    }

    public static TryReadLockCookie Create(Progress.IProgressIndicator progress, IShellLocks locks, Func<bool> interrupt, bool synchronous = true) =>
      new TryReadLockCookie(locks.UsingReadLock());

    public void Dispose() => myLock.Dispose();
  }
}

namespace JetBrains.Threading
{
  using JetBrains.DataFlow;
  using JetBrains.Lifetimes;

  /// <summary>The thread kinds grouping events run on.</summary>
  public enum Rgc
  {
    Guarded,
    Invariant
  }

  /// <summary>An event that groups bursts of firings into one; here each firing passes at once.</summary>
  public class GroupingEvent
  {
    private readonly Lifetime myLifetime;
    private readonly Action myAction;

    public GroupingEvent(Lifetime lifetime, string name, Action action)
    {
      myLifetime = lifetime;
      myAction = action;
      Outgoing = new SimpleSignal(lifetime, name);
    }

    public ISimpleSignal Outgoing { get; }

    /// <summary>How long the event would wait for more firings before passing them on.</summary>
    public TimeSpan Interval { get; set; }

    public void FireIncoming()
    {
      if (!myLifetime.IsAlive) return;
      myAction?.Invoke();
      Outgoing.Fire();
    }

    public void FireIncomingDontProlongate() => FireIncoming();
  }

  /// <summary>The main thread's dispatcher; here work runs at once on the caller's thread.</summary>
  public class JetDispatcher
  {
    public bool CheckAccess() => true;

    public void BeginInvoke(string name, Action action) => action();
  }
}

namespace JetBrains.Threading
{
  using JetBrains.Application.Threading;

  public static class ThreadingEx
  {
    /// <summary>Runs the action under the locks now (see <see cref="ShellLocksEx"/>), while the lifetime lives.</summary>
    public static void ExecuteOrQueueEx(this IThreading threading, Lifetime lifetime, string name, Action action)
    {
      if (threading is IShellLocks locks) locks.ExecuteOrQueue(lifetime, name, action);
      else if (lifetime.IsAlive) action();
    }
  }
}
