// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.InterruptableReadActivityThe,
// InterruptableReadActivity, InterruptableActivityCookie): work under the read lock that stops when a write is coming.
// Plain: the activity runs at once on the calling thread and is interrupted only by its own condition (and, for
// InterruptableReadActivity, by its lifetime's end): Start, Work under the read lock, then Finish, or OnInterrupt
// instead of Finish when interrupted.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  public class InterruptableReadActivityThe
  {
    private readonly IShellLocks myLocks;
    private readonly Func<bool> myIsInterrupted;

    public InterruptableReadActivityThe(JetBrains.Lifetimes.Lifetime lifetime, IShellLocks locks, Func<bool> isInterrupted)
    {
      myLocks = locks;
      myIsInterrupted = isInterrupted;
    }

    /// <summary>For diagnostics only.</summary>
    public string Name { get; set; }

    public Action FuncRun { get; set; }

    /// <summary>Called when the run was interrupted.</summary>
    public Action FuncCancelled { get; set; }

    /// <summary>Runs after FuncRun when it was not interrupted.</summary>
    public Action FuncCompleted { get; set; }

    public void DoStart()
    {
      try
      {
        using (myLocks.UsingReadLock())
        using (InterruptableActivityCookie.Start(myIsInterrupted))
          FuncRun?.Invoke();
      }
      catch (OperationCanceledException)
      {
        FuncCancelled?.Invoke();
        return;
      }
      FuncCompleted?.Invoke();
    }
  }

  public abstract class InterruptableReadActivity
  {
    private readonly Lifetime myLifetime;
    private readonly IShellLocks myLocks;
    private readonly Func<bool> myCheckForInterrupt;

    protected InterruptableReadActivity(Lifetime lifetime, IShellLocks locks, Func<bool> checkForInterrupt = null)
    {
      myLifetime = lifetime;
      myLocks = locks;
      myCheckForInterrupt = checkForInterrupt ?? (() => false);
    }

    protected abstract string ThreadName { get; }
    protected abstract void Start();
    protected abstract void Work();
    protected abstract void Finish();
    protected virtual void OnInterrupt() { }

    public void DoStart()
    {
      if (!myLifetime.IsAlive) return;
      Start();
      try
      {
        using (myLocks.UsingReadLock())
        using (InterruptableActivityCookie.Start(() => !myLifetime.IsAlive || myCheckForInterrupt()))
        {
          InterruptableActivityCookie.CheckAndThrow();
          Work();
        }
      }
      catch (OperationCanceledException)
      {
        OnInterrupt();
        return;
      }
      if (myLifetime.IsAlive) Finish();
    }
  }

  public sealed class InterruptableActivityCookie : IDisposable
  {
    [ThreadStatic] private static Func<bool> ourIsInterrupted;
    private readonly Func<bool> myPrevious;

    public InterruptableActivityCookie(Func<bool> isInterrupted)
    {
      myPrevious = ourIsInterrupted;
      ourIsInterrupted = isInterrupted;
    }

    internal static InterruptableActivityCookie Start(Func<bool> isInterrupted) => new InterruptableActivityCookie(isInterrupted);

    /// <summary>Throws OperationCanceledException when the activity of this thread is to stop.</summary>
    public static void CheckAndThrow()
    {
      if (ourIsInterrupted != null && ourIsInterrupted())
        throw new OperationCanceledException();
    }

    public void Dispose() => ourIsInterrupted = myPrevious;
  }
}
