// Stand-in for the maker's utility library (JetBrains.Util.Threading.SynchronizedLifetime): a lifetime nested in the
// given one whose termination waits for the actions run under it; an action runs only while it lives.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Util.Threading
{
  public class SynchronizedLifetime
  {
    public enum TerminationThreadAffinity
    {
      Any,
      MainShellThread,
      QueueToMainThread
    }

    private readonly object myLock = new object();
    private readonly LifetimeDefinition myDefinition = new LifetimeDefinition();

    /// <summary>Plain: termination runs on the thread that ends the outer lifetime, whatever the affinity.</summary>
    public SynchronizedLifetime(Lifetime lifetime, TerminationThreadAffinity affinity)
    {
      lifetime.OnTermination(() =>
      {
        lock (myLock) myDefinition.Terminate();
      });
    }

    public Lifetime Lifetime => myDefinition.Lifetime;

    public void ExecuteIfNotTerminated(Action action)
    {
      lock (myLock)
        if (myDefinition.IsAlive)
          action();
    }

    /// <summary>The function's value; the default when the lifetime has ended.</summary>
    public T ExecuteIfNotTerminated<T>(Func<T> function)
    {
      lock (myLock)
        return myDefinition.IsAlive ? function() : default(T);
    }
  }
}
