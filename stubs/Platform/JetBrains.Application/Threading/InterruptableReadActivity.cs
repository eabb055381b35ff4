// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.InterruptableReadActivityThe,
// InterruptableActivityCookie): work under the read lock that stops when a write is coming. Plain: the activity
// runs at once on the calling thread and is interrupted only by its own condition.
using System;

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
      }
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
