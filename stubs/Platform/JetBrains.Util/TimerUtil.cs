// Stand-in for the maker's utility library (JetBrains.Util.TimerUtil): a timer that calls an action at an interval
// from Start until the lifetime ends. Working.
using System;
using System.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Util
{
  public static class TimerUtil
  {
    public static LifetimeTimer CreateTimer(Lifetime lifetime, TimeSpan interval, Action action) => new LifetimeTimer(lifetime, interval, action);
  }

  public sealed class LifetimeTimer
  {
    private readonly Lifetime myLifetime;
    private readonly TimeSpan myInterval;
    private readonly Action myAction;

    public LifetimeTimer(Lifetime lifetime, TimeSpan interval, Action action)
    {
      myLifetime = lifetime;
      myInterval = interval;
      myAction = action;
    }

    public void Start()
    {
      if (!myLifetime.IsAlive) return;
      var timer = new Timer(_ =>
      {
        if (myLifetime.IsAlive)
          myAction();
      }, null, myInterval, myInterval);
      myLifetime.OnTermination(timer.Dispose);
    }
  }
}
