/*
 * Pairs an AddMessage method with a MessageAdded event, a readable message sequence and a
 * HasMessages flag.
 */
using System.Collections.Generic;
using JetBrains.Profiler.Profile;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public interface ILogKeeper
  {
    event System.Action<MessageInfo> MessageAdded;
    IEnumerable<MessageInfo> Messages { get; }
    bool HasMessages { get; }

    void AddMessage(MessageInfo message);
  }
}
