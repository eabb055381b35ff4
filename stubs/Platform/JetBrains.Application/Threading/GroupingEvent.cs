// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.GroupingEvent): an event that runs its
// action once a burst of firings has been quiet for its interval. Plain: the action runs on a timer's thread.
using System;
using System.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  public class GroupingEvent
  {
    private readonly object myLock = new object();
    private readonly Lifetime myLifetime;
    private readonly TimeSpan myInterval;
    private readonly Action myAction;
    private Timer myTimer;

    public GroupingEvent(Lifetime lifetime, string name, TimeSpan interval, Action action)
    {
      myLifetime = lifetime;
      Name = name;
      myInterval = interval;
      myAction = action;
      lifetime.OnTermination(() => { lock (myLock) myTimer?.Dispose(); });
    }

    public string Name { get; }

    /// <summary>Starts the interval again; the action runs when it passes without another firing.</summary>
    public void FireIncoming()
    {
      lock (myLock)
      {
        if (!myLifetime.IsAlive) return;
        myTimer?.Dispose();
        myTimer = new Timer(_ =>
        {
          lock (myLock) myTimer = null;
          if (myLifetime.IsAlive) myAction();
        }, null, myInterval, Timeout.InfiniteTimeSpan);
      }
    }
  }
}
