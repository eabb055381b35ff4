using JetBrains.DataFlow;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  /// <summary>
  /// Provides collection of registered sessions and some common operations over sessions 
  /// </summary>
  public interface ISessionCollection
  {
    ISignal<SessionData> OnRegister { get; }
    ISignal<SessionData> OnUnregister { get; }
    ICollectionEvents<SessionData> Sessions { get; }
    /// <summary>
    /// Returns whether deletion succeeded; removal is expected to raise OnUnregister.
    /// </summary>
    bool TryDeleteSession(SessionData session);
    /// <summary>
    /// Live flag that is true while the collection holds at least one session.
    /// </summary>
    IProperty<bool> HasRegisteredSession { get; }
  }
}
