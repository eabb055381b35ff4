/*
 * Keeps a profiling's messages while its lifetime lives. BeforeProfilingStarted subscribes
 * AddMessage to the host subscription's message stream for the profiler's lifetime. Each accepted
 * message is appended under a lock and then announced through MessageAdded, and Messages and
 * HasMessages read the list under the same lock.
 */
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  /// <summary>The messages of a profiling's cores, kept for as long as the lifetime lives; as a viewer it takes them from the profiling.</summary>
  public class LogKeeper : ILogKeeper, ICustomProfilingViewer
  {
    private readonly object myLock = new object();
    private readonly List<MessageInfo> myMessages = new List<MessageInfo>();
    private readonly Lifetime myLifetime;

    public LogKeeper(Lifetime lifetime)
    {
      myLifetime = lifetime;
    }

    public event Action<MessageInfo> MessageAdded;

    public IEnumerable<MessageInfo> Messages
    {
      get
      {
        // Returns a copy, so callers can enumerate while messages keep arriving.
        lock (myLock) return myMessages.ToArray();
      }
    }

    public bool HasMessages
    {
      get
      {
        lock (myLock) return myMessages.Count > 0;
      }
    }

    public void AddMessage(MessageInfo message)
    {
      // Once the lifetime ends, messages are dropped and raise no event.
      if (!myLifetime.IsAlive) return;
      lock (myLock) myMessages.Add(message);
      // Raised after the lock is released, so handlers run without holding it.
      MessageAdded?.Invoke(message);
    }

    public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription) =>
      hostProfileSubscription.Messages.Advise(profilerLt, AddMessage);
  }
}
