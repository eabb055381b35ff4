/*
 * Keeps the shell-wide list of profiling sessions and announces each one that is added or removed.
 * A lock guards the list and the HasRegisteredSession flag together, so the flag always matches
 * the count. The OnRegister and OnUnregister signals fire after the lock is released, so handlers
 * never run while holding it. The signals and the flag live as long as the lifetime passed in.
 */
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  /// <summary>
  /// The sessions registered in the shell, from their start until they are deleted.
  /// </summary>
  [ShellComponent]
  public class SessionCollection : ISessionCollection
  {
    private readonly object myLock = new object();
    private readonly ListEvents<SessionData> mySessions = new ListEvents<SessionData>("Sessions");
    private readonly Signal<SessionData> myOnRegister;
    private readonly Signal<SessionData> myOnUnregister;

    public SessionCollection(Lifetime lifetime)
    {
      myOnRegister = new Signal<SessionData>(lifetime, "SessionCollection.OnRegister");
      myOnUnregister = new Signal<SessionData>(lifetime, "SessionCollection.OnUnregister");
      HasRegisteredSession = new Property<bool>(lifetime, "SessionCollection.HasRegisteredSession", false);
    }

    public ISignal<SessionData> OnRegister => myOnRegister;
    public ISignal<SessionData> OnUnregister => myOnUnregister;
    public ICollectionEvents<SessionData> Sessions => mySessions;
    public IProperty<bool> HasRegisteredSession { get; }

    /// <summary>
    /// Adds without checking for a duplicate, so registering the same session twice adds it twice
    /// and fires OnRegister twice.
    /// </summary>
    public void Register(SessionData session)
    {
      lock (myLock)
      {
        mySessions.Add(session);
        HasRegisteredSession.Value = true;
      }

      // Fired outside the lock so that a handler calling back into this class cannot deadlock.
      myOnRegister.Fire(session);
    }

    public bool TryDeleteSession(SessionData session)
    {
      lock (myLock)
      {
        if (!mySessions.Remove(session))
          return false;
        // Recomputed from the count rather than cleared, so the flag stays true while any session
        // remains.
        HasRegisteredSession.Value = mySessions.Count > 0;
      }

      myOnUnregister.Fire(session);
      return true;
    }
  }
}
