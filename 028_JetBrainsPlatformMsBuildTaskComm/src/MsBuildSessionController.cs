/*
 * Hosts the client end of a socket protocol inside an MSBuild process and turns each session the
 * peer opens into a local session host. Start builds a protocol over a dispatcher and a client
 * socket wire on the given port, binds a model to it, and subscribes to session, verbosity and
 * extra-logger changes. It then arms a watchdog on the parent process and finally runs the
 * dispatcher. ViewSession and CreateSession pick the host by session type and keep the live one in
 * myCurrentSession until its session lifetime ends. A Shutdown signal from any session terminates
 * the top-level lifetime shared by the dispatcher, wire and model.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
using JetBrains.Platform.MsBuild.TaskCommon.Build;
using JetBrains.Platform.MsBuild.TaskCommon.ProjectModel;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util.Logging;

namespace JetBrains.Platform.MsBuild.TaskCommon
{
  public class MsBuildSessionController
  {
    private readonly ILogger myLogger = Logger.GetLogger("Core");
    
    /// <summary>
    /// Name of the environment variable and the exit code handed to the watchdog at the end of
    /// Start.
    /// </summary>
    private const string PARENT_PROCESS_PID_ENV_VARIABLE = "MSBUILD_TASK_PARENT_PROCESS_PID";
    private const int EXIT_CODE_ON_PARENT_PROCESS_DEATH = 239;
    
    [CanBeNull]
    private MsBuildSession myCurrentSession;
    
    /// <summary>
    /// Any exception, including an unparseable port, is logged and swallowed, so Start returns
    /// normally instead of throwing to its caller.
    /// </summary>
    public void Start([NotNull] string loggerPath, [NotNull] string portValue)
    {
      LoggerService.Initialize(loggerPath);
      try
      {
        myLogger.Info("MsBuild process with Id = " + Process.GetCurrentProcess().Id);
        myLogger.Info("Start ControllerTask...");

        int port;
        if (!int.TryParse(portValue, out port))
          throw new ArgumentException("Can't parse '{0}' as port value (int)".FormatEx(portValue));

        // Child of the eternal lifetime that everything below hangs off; the Shutdown handler
        // below is the only place that terminates it.
        var definition = Lifetimes.Define(EternalLifetime.Instance);
        var lifetime = definition.Lifetime;
        RdSimpleDispatcher endlessDispatcher = new RdSimpleDispatcher(lifetime, myLogger);

        myLogger.Info("Create protocol...");
        Protocol protocol = new Protocol(new Serializers(), new Identities(IdKind.Client), endlessDispatcher, creatingProtocol =>
        {
          myLogger.Info("Creating SocketWire with port = {0}", port);
          return new SocketWire.Client(lifetime, creatingProtocol, port, "MsBuildSessionClient", false);
        });

        myLogger.Info("Create MsBuildModel and advise for new sessions...");
        MsBuildModel.MsBuildModel msbuildModel = new MsBuildModel.MsBuildModel(lifetime, protocol);

        // ViewNotNull gives each non-null session value its own sessionLifetime, and this handler
        // is attached before Initialized is set true.
        msbuildModel.Session.ViewNotNull(lifetime, (sessionLifetime, protocolSession) =>
        {
          protocolSession.Shutdown.Advise(sessionLifetime, () =>
          {
            definition.Terminate();
          });

          ViewSession(sessionLifetime, protocolSession);
        });

        msbuildModel.Initialized.SetValue(true);
        
        
        myLogger.Info("Subscribe for changes...");
        msbuildModel.LoggingLevel.Advise(lifetime, level =>
        {
          myLogger.Info("Change Verbosity to {0}", level);
          LoggerService.ChangeVerbosity(level);
        });
        msbuildModel.AdditionalLoggers.Advise(lifetime, args =>
        {
          // Only Add and Remove are handled; any other map event kind matches neither check and is
          // ignored.
          if (args.Kind == MapEventKind.Add)
          {
            myLogger.Info("Add logger {0} '{1}' as {2}", args.Key, args.NewValue.Path, args.NewValue.LoggingLevel);
            LoggerService.AddAdditionalLogger(args.Key, args.NewValue);
          }
          if (args.Kind == MapEventKind.Remove)
          {
            myLogger.Info("Remove logger {0}", args.Key);
            LoggerService.RemoveAdditionalLogger(args.Key);
          }
        });
        
        myLogger.Info("Setup process watchdog...");
        ProcessWatchdog.KillSelfIfOtherProcessExits(PARENT_PROCESS_PID_ENV_VARIABLE, EXIT_CODE_ON_PARENT_PROCESS_DEATH, myLogger, 1000);
        
        myLogger.Info("Run dispatcher...");
        endlessDispatcher.Run();
      }
      catch (Exception e)
      {
        myLogger.Error(e);
      }
    }
    
    /// <summary>
    /// If CreateSession fails, nothing is stored and myCurrentSession keeps its earlier value;
    /// otherwise the new host is stored and cleared again when sessionLifetime ends.
    /// </summary>
    private void ViewSession(Lifetime sessionLifetime, Session protocolSession)
    {
      myLogger.Info("Get protocol session '{0}'", protocolSession.GetType().Name);
      
      var createdSession = CreateSession(sessionLifetime, protocolSession);
      if (createdSession == null)
        return;
      
      myLogger.Info("Msbuild session '{0}' created", createdSession.GetType().Name);
      myCurrentSession = createdSession;
      
      sessionLifetime.AddAction(() =>
      {
        myCurrentSession = null;
        myLogger.Info("Msbuild session '{0}' was terminated", createdSession.GetType().Name);
      });
    }

    /// <summary>
    /// Project model sessions get the session lifetime and build sessions do not; an unknown
    /// session type throws inside the try, so it is logged and returned as null like any
    /// construction failure.
    /// </summary>
    [CanBeNull]
    private MsBuildSession CreateSession(Lifetime sessionLifetime, Session protocolSession)
    {
      try
      {
        // Project model builder
        if (protocolSession is ProjectModelSession projectModelSession)
          return new ProjectModelSessionHost(sessionLifetime, projectModelSession);

        // Build session
        if (protocolSession is RdBuildSession rdBuildSession)
          return new BuildSessionHost(rdBuildSession);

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
