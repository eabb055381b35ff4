using System;
using DORSANEX.Plugin.Interfaces;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation
{
  /// <summary>
  /// Queues actions to the main thread through the shell locks, for as long as the scope lives.
  /// </summary>
  public class StaThreadDispatcher : IStaThreadDispatcher
  {
    private readonly Lifetime myLifetime;
    private readonly IShellLocks myLocks;

    public StaThreadDispatcher(Lifetime lifetime, IShellLocks locks)
    {
      myLifetime = lifetime;
      myLocks = locks;
    }

    public void Invoke(Action action)
    {
      myLocks.ExecuteOrQueue(myLifetime, nameof(StaThreadDispatcher), action);
    }
  }
}
