/*
 * Runs the worker side of an MSBuild session. Start sets up logging, connects to the parent over a
 * client socket on the given port, and builds the MsBuildModel on a protocol lifetime. Each
 * session the other side publishes is wrapped in a host chosen by its type and kept in
 * myCurrentSession until its lifetime ends. A Shutdown signal from a session terminates the whole
 * protocol lifetime. Logging-level and extra-logger changes from the model go to LoggerService, a
 * watchdog ties this process to its parent, and the dispatcher runs last.
 */
using System;
using System.Diagnostics;
using System.IO;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Platform.MsBuild.TaskCommon.Build;
using JetBrains.Platform.MsBuild.TaskCommon.ProjectModel;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
using LoggingLevel = JetBrains.Util.LoggingLevel;

namespace JetBrains.Platform.MsBuild.TaskCommon
{
  /// <summary>
  /// Common base type for the hosts CreateSession returns; it declares no members.
  /// </summary>
  public abstract class MsBuildSession
  {
  }

  /// <summary>
  /// Start msbuild worker process
  /// </summary>
  public class MsBuildSessionController
  {
    private const string PARENT_PROCESS_PID_ENV_VARIABLE = "MSBUILD_TASK_PARENT_PROCESS_PID";
    /// <summary>
    /// Exit code handed to the watchdog for use when the parent process ends.
    /// </summary>
    private const int EXIT_CODE_ON_PARENT_PROCESS_DEATH = 239;

    /// <summary>
    /// Host of the active session, or null between sessions; set in ViewSession and cleared when
    /// that session's lifetime ends.
    /// </summary>
    private MsBuildSession myCurrentSession;
    private readonly ILogger myLogger = JetBrains.Util.Logger.GetLogger("Core");

    public void Start(string loggerPath, string portValue)
    {
      // Called before the try block, so logging is set up for any failure reported below.
      LoggerService.Initialize(loggerPath);
      try
      {
        myLogger.Info($"MsBuild process with Id = {Process.GetCurrentProcess().Id}");
        myLogger.Info("Start ControllerTask...");
        int port;
        // A non-numeric port throws here; the catch at the end logs it, and Start returns without
        // connecting.
        if (!int.TryParse(portValue, out port))
        {
          throw new ArgumentException("Can't parse '{0}' as port value (int)".FormatEx(portValue));
        }
        // Parent of every subscription below; terminating it, as a session Shutdown does, ends the
        // socket, the model and all the advises together.
        var protocolLifetimeDef = Lifetime.Define(Lifetime.Eternal);
        var protocolLifetime = protocolLifetimeDef.Lifetime;
        var dispatcher = new RdSimpleDispatcher(protocolLifetime, myLogger);
        
        myLogger.Info("Create protocol...");
        var protocol = new Protocol(new Serializers(), new Identities(IdKind.Client), dispatcher, creatingProtocol =>
        {
          myLogger.Info("Creating SocketWire with port = {0}", port);
          // We need only one socket connection for msbuild session, treat is as client
          // And we don't need keep-alive because we will use it for short time
          return new SocketWire.Client(protocolLifetime, creatingProtocol, port, "MsBuildSessionClient", false);
        });

        myLogger.Info("Create MsBuildModel and advise for new sessions...");
        var msBuildModel = new MsBuildModel.MsBuildModel(protocolLifetime, protocol);
        msBuildModel.Session.ViewNotNull(protocolLifetime, (sessionLifetime, protocolSession) =>
        {
          // Shutdown ends the protocol lifetime, not only this session's lifetime.
          protocolSession.Shutdown.Advise(sessionLifetime, () => protocolLifetimeDef.Terminate());
          ViewSession(sessionLifetime, protocolSession);
        });
        // Raised only after the session handler above is in place.
        msBuildModel.Initialized.SetValue(true);
        
        myLogger.Info("Subscribe for changes...");
        msBuildModel.LoggingLevel.Advise(protocolLifetime, level =>
        {
          myLogger.Info("Change Verbosity to {0}", level);
          LoggerService.ChangeVerbosity(level);
        });
        // Only Added and Removed events are acted on; other map event kinds are ignored.
        msBuildModel.AdditionalLoggers.Advise(protocolLifetime, args =>
        {
          if (args.Kind == MapEventKind.Added)
          {
            myLogger.Info("Add logger {0} '{1}' as {2}", args.Key, args.NewValue.Path, args.NewValue.LoggingLevel);
            LoggerService.AddAdditionalLogger(args.Key, args.NewValue);
          }

          if (args.Kind == MapEventKind.Removed)
          {
            myLogger.Info("Remove logger {0}", args.Key);
            LoggerService.RemoveAdditionalLogger(args.Key);
          }
        });
        
        // Watchdog for current process. If something happens with parent process -
        // then kill current process.
        myLogger.Info("Setup process watchdog...");
        ProcessWatchdog.KillSelfIfOtherProcessExits(
          PARENT_PROCESS_PID_ENV_VARIABLE, 
          EXIT_CODE_ON_PARENT_PROCESS_DEATH, 
          myLogger,
          timeoutMs: 1000);

        myLogger.Info("Run dispatcher...");
        // Runs last, after every subscription and the watchdog have been set up.
        dispatcher.Run();
      }
      catch (Exception e)
      {
        // An exception from any step is logged and swallowed, and Start then returns.
        myLogger.Error(e);
      }
    }

    /// <summary>
    /// After session creation:
    /// - create/host it (specific for different kind of sessions like BuildSessionHost)
    /// - log its termination
    /// </summary>
    void ViewSession(Lifetime sessionLifetime, Session protocolSession)
    {
      myLogger.Info($"Get protocol session '{protocolSession.GetType().Name}'");

      // A null result means creation failed and was already logged; myCurrentSession is then left
      // as it was.
      var session = CreateSession(sessionLifetime, protocolSession);
      if (session == null)
        return;

      myLogger.Info($"Msbuild session '{session.GetType().Name}' created");
      myCurrentSession = session;
      // Tied to sessionLifetime, so the field is reset and the end is logged when this session
      // ends.
      sessionLifetime.AddAction(() =>
      {
        myCurrentSession = null;
        myLogger.Info($"Msbuild session '{session.GetType().Name}' was terminated");
      });
    }

    [CanBeNull]
    private MsBuildSession CreateSession(Lifetime sessionLifetime, Session protocolSession)
    {
      try
      {
        // Dispatches on the runtime type: project-model sessions get a host bound to the session
        // lifetime, and build sessions get a host without it.
        var projectModelSession = protocolSession as ProjectModelSession;
        if (projectModelSession != null)
          return new ProjectModelSessionHost(sessionLifetime, projectModelSession);

        var buildSession = protocolSession as RdBuildSession;
        if (buildSession != null)
          return new BuildSessionHost(buildSession);

        // An unknown session type throws into the catch below, so it logs an error and yields
        // null, the same as a failing host constructor.
        throw new InvalidOperationException($"Unknown protocolSession {protocolSession.GetType().Name}");
      }
      catch (Exception e)
      {
        myLogger.Error(e, "Can't create MsBuild session");
        return null;
      }
    }
  }
}
