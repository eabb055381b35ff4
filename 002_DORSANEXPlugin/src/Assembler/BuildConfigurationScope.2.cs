#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Armature;
using DORSANEX.Plugin.Dal.Diff;
using DORSANEX.Plugin.Dal.Storage;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Implementation;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Tasks;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Assembler
{
  public partial class BuildConfigurationScope : StandardFactory, IBuildConfigurationScope
  {
    protected readonly Lifetime Lifetime;
    private static readonly ILogger ourLogger = Logger.GetLogger<BuildConfigurationScope>();

    private readonly IAsyncDataController<int> myActiveSubscriptionsCountDown;
    private readonly Dictionary<SessionId, Detacher> myDetachers = new();
    private readonly ListEvents<ISession> myActiveSessions = new();

    /// <summary>
    /// Registers the detacher in myDetachers only while the session's ETW streaming lifetime is
    /// alive, so DetachSession finds it just for streaming sessions.
    /// </summary>
    private Detacher CreateDetacher(SessionScope session)
    {
      var detacher = session.Builder.Build<Detacher>();
      var etwLifetime = session.Builder.Build<IEtwStreamingLifetime>();

      // Dictionary.Add throws on a duplicate id, so a session id must not start streaming twice
      // while its earlier entry is still present.
      Action handleSessionStart = () => myDetachers.Add(session.Id, detacher);
      Action handleSessionFinish = () => myDetachers.Remove(session.Id);
      etwLifetime.Lifetime.Bracket(handleSessionStart, handleSessionFinish);

      return detacher;
    }

    /// <summary>
    /// Each session header starts child-process monitoring for that process; children that start
    /// get their own sessions, bound to the child's lifetime.
    /// </summary>
    private void AttachChildren(Lifetime sessionActiveLifetime, SessionScope session)
    {
      // This monitor is produce correct results only when ETW is subscribed, otherwise we can miss some results. 
      Builder.Build<IChildProcessesMonitor>();

      var streamingDataProvider = session.Builder.Build<IEtwStreamingDataProvider>();
      streamingDataProvider.OnSessionHeader.Advise(sessionActiveLifetime, header =>
      {
        ourLogger.Info("Start monitor children for session (id: {0}): {1}, pid: {2}", session.Id,
          session.ProcessInfo.CommandLine, header.ProcessId);
        // Counts live child-monitor subscriptions; the stop callback below decrements it, so each
        // start must be paired with exactly one stop.
        myActiveSubscriptionsCountDown.Value++;
        ourLogger.Verbose("Active monitor children subscriptions count: {0}", myActiveSubscriptionsCountDown.Value);

        Builder.Build<IChildProcessesMonitor>().StartChildProcessesMonitoring(
          header.ProcessId,
          sessionActiveLifetime,
          info =>
          {
            // Child sessions are created on the STA dispatcher thread, not on the monitor's
            // callback thread.
            Builder.Build<IStaThreadDispatcher>().Invoke(() =>
            {
              var dorsanexController = session.Builder.Build<IEtwSessionController>().DorsanexEtwController;
              var processInfo = new ProcessInfo(info.ImageName ?? "", info.ProcessId);

              // A child can exit before it is found or attached; the failure is logged and skipped
              // so that monitoring of the other children continues.
              try
              {
                var process = Process.GetProcessById(info.ProcessId);
                var sessionInfo = StartSession(processInfo, false);
                dorsanexController.CreateClrSession(info.Lifetime, process, sessionInfo.Handle, true);
              }
              catch (Exception e)
              {
                ourLogger.Info($"Can't start session for process: {session.ProcessInfo.CommandLine}, pid: {info.ProcessId}, cause {e.Message}");
              }
            });
          },
          () =>
          {
            ourLogger.Info("Stop monitor children for session (id: {0}): {1}, pid: {2}", session.Id,
              session.ProcessInfo.CommandLine, header.ProcessId);
            myActiveSubscriptionsCountDown.Value--;
            ourLogger.Verbose("Active monitor children subscriptions count: {0}",
              myActiveSubscriptionsCountDown.Value);
          }
        );
      });
    }

    protected virtual SessionScope CreateSessionScope(ProcessInfo processInfo, Lifetime lifetime)
    {
      return new SessionScope(lifetime, Builder, processInfo);
    }

    public void DetachSession(SessionId sessionId)
    {
      // Unknown or already finished sessions are ignored.
      if (myDetachers.GetValueSafe(sessionId) is { } detacher)
        detacher.Detach();
    }

    /// <summary>
    /// Builds these services eagerly so they exist before any session starts, rather than on first
    /// request.
    /// </summary>
    public IBuildConfigurationScope ForceBuild()
    {
      Builder.Build<IActualIssuesService>();
      Builder.Build<ISuspicionMatcherService>();

      return this;
    }
  }
}
