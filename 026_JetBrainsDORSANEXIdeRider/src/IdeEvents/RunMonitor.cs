/*
 * Connects the frontend's run requests to Dorsanex sessions. A PrepareForRun call looks up the
 * scope for the named build configuration and starts a session there. It returns the session id,
 * the raw handle value, this process's id and the detach event name. DetachSession messages look
 * up the same scope and detach the given session.
 */
using DORSANEX.Plugin.Assembler;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using System.Diagnostics;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Rd.Tasks;
using JetBrains.Rider.Model;

namespace JetBrains.DORSANEX.Ide.Rider.IdeEvents
{
  public class RunMonitor
  {
    public RunMonitor(Lifetime lifetime, DorsanexModel dorsanexModel, IDorsanexScope dorsanexScope)
    {
      dorsanexModel.PrepareForRun.Set((lf, args) =>
      {
        // A request that arrives after the lifetime has ended gets a faulted task instead of a new
        // session.
        if (!lifetime.IsAlive)
          return RdTask<PrepareForRunResult>.Faulted(new System.InvalidOperationException("Dynamic program analysis is disabled"));
        var configurationScope = dorsanexScope.GetBuildConfigurationScope(new BuildConfigurationInfo {Identity = new BuildConfigurationId(args.BuildConfigurationId), Name = args.BuildConfigurationId});

        var startedSessionInfo = configurationScope.StartSession(new ProcessInfo("commandLine", null), true);
        var safeFileHandle = startedSessionInfo.Handle;
        // The handle crosses the protocol as a plain 64-bit number next to this process's id, and
        // the session id is cast to int.
        return RdTask<PrepareForRunResult>.Successful(new PrepareForRunResult((int) startedSessionInfo.SessionId, safeFileHandle.DangerousGetHandle().ToInt64(),
          Process.GetCurrentProcess().Id, startedSessionInfo.DetachEventName));
      });

      dorsanexModel.DetachSession.Advise(lifetime, detachSessionArgs =>
      {
        // Here the name is the id's ToString, whereas PrepareForRun uses the raw id string as the
        // name.
        var configurationScope = dorsanexScope.GetBuildConfigurationScope(new BuildConfigurationInfo {Identity = new BuildConfigurationId(detachSessionArgs.BuildConfigurationId), Name = new BuildConfigurationId(detachSessionArgs.BuildConfigurationId).ToString()});

        var sessionId = new SessionId(detachSessionArgs.SessionId);
        configurationScope.DetachSession(sessionId);
      });
    }
  }
}
