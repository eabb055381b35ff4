/*
 * Adds signals for session creation, session finish and finished snapshots to the results handler,
 * and exposes the current session's data.
 */
using JetBrains.DataFlow;
using JetBrains.Profiler.Host;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public interface ICurrentSessionController : IProfilerResultsHandler
  {
    ISignal<SessionData> SessionCreated { get; }
    ISignal<SessionData> SessionFinished { get; }
    /// <summary>
    /// Each snapshot notification pairs the artefact with the process info of the profilee it came
    /// from.
    /// </summary>
    ISignal<Pair<Artefact, ProfileeProcessInfo>> SnapshotDone { get; }
    SessionData Data { get; }
  }
}
