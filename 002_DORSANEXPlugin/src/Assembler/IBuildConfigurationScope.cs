/*
 * Starts a session for a process within one build configuration, optionally attaching child
 * processes, and detaches a session later by its SessionId.
 */
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.IdeEvents;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Assembler
{
  public interface IBuildConfigurationScope
  {
    /// <summary>
    /// Keep the returned SessionId, because DetachSession takes it.
    /// </summary>
    [MustUseReturnValue]
    StartedSessionInfo StartSession(ProcessInfo processInfo, bool attachChildren);

    void DetachSession(SessionId sessionId);
  }
}
