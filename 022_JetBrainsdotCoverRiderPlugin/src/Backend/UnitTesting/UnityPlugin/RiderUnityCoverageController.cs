/*
 * Manages the external Unity coverage service process and its connection to Rider. A coverage
 * request from the solution model writes a temporary config file with the Unity path, arguments,
 * connections folder and filters, then launches the service executable that sits next to this
 * assembly. The current service model is kept in a property: when its bound state turns false, the
 * disconnection signal fires, and its snapshot, log and alert events are passed to a registered
 * results handler. EnsureUnityCoverageServiceIsConnected chains connection attempts under a lock
 * so they run one after another, and leaves new connections to
 * CreateUnityCoverageServiceConnectionTask.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.dotCover.UnityService.Parameters;
using JetBrains.dotCover.UnityService.RdModel.Client;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Profiler.Profile;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.ReSharper.Host.Features;
using JetBrains.ReSharper.Host.Features.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Rider.Model;
using JetBrains.Util;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  [SolutionComponent]
  internal partial class RiderUnityCoverageController : IRiderUnityCoverageController
  {
    // wait for a Unity process with debugger started, which up to 10 seconds on slow machines
    private const int WaitForConnectionTimeoutSec = 10;
    
    /// <summary>
    /// Resolved once from the directory that holds this assembly.
    /// </summary>
    private static readonly string ourUnityServicePath =
      typeof(RiderUnityCoverageController).Assembly.GetPath().Directory.Combine("JetBrains.dotCover.UnityService.exe").FullPath;

    private readonly Lifetime myLifetime;
    private readonly ILogger myLogger;
    private readonly IRiderUnityFiltersProvider myUnityFiltersProvider;
    private readonly IShellLocks myShellLocks;
    
    /// <summary>
    /// Sits under the host folder for the current application session and is passed to the service
    /// as ConnectionsFolderPath.
    /// </summary>
    private readonly FileSystemPath myUnityCoverageServiceConnectionsFolder;
    
    // model from the current active Unity service for currently developed solution
    // null of no service is active
    private readonly IProperty<DotCoverUnityServiceModel> myUnityCoverageServiceModel;

    // connection task (or completed already connection result if connection task has finished)
    private Task<bool> myUnityCoverageServiceConnectionTask;
    /// <summary>
    /// Guards reading and replacing the connection task chain.
    /// </summary>
    private readonly object myUnityCoverageServiceConnectionSync = new object();

    public RiderUnityCoverageController(Lifetime lifetime, ILogger logger, SolutionModel solutionModel,
      IApplicationHost applicationHost, IRiderUnityFiltersProvider unityFiltersProvider, IShellLocks shellLocks
      )
    {
      myLifetime = lifetime;
      myLogger = logger;
      myUnityFiltersProvider = unityFiltersProvider;
      myShellLocks = shellLocks;

      myUnityCoverageServiceConnectionsFolder =
        applicationHost.GetHostFolder(HostFolderLifetime.CurrentApplicationSession,
          ApplicationHostDetails.Resharper) /
        "UnityCoverage" / "ServiceConnections";

      myUnityCoverageServiceModel = new Property<DotCoverUnityServiceModel>(lifetime, "RiderUnityCoverageController.UnityCoverageServiceModel");
      // A completed false task gives the first connection request something to chain onto.
      myUnityCoverageServiceConnectionTask = Task.FromResult(false);

      UnityCoverageServiceDisconnected = new SimpleSignal(lifetime, "RiderUnityCoverageController.UnityCoverageServiceDisconnected");

      // Applies to each non-null model within its own lifetime; a change to unbound fires the
      // disconnection signal, which results handlers report as the editor closing.
      myUnityCoverageServiceModel.WhenNotNull(lifetime, (lt, model) =>
      {
        model.IsBoundProperty.Change.Advise(lt, bound => { if (!bound) UnityCoverageServiceDisconnected.Fire(); });
      });

      var dotCoverModel = solutionModel.GetCurrentSolution().GetDotCoverModel();
      // Every request launches a new service process.
      dotCoverModel.UnityCoverageRequested.Advise(lifetime, StartUnityCoverageService);
    }

    private void StartUnityCoverageService(RdDotCoverUnityConfigurationParameters unityConfigurationParameters)
    {
      myLogger.Verbose("Starting Unity Coverage Service: {0}", unityConfigurationParameters);

      // The temp file path reaches the service through its arguments; it is deleted here only when
      // starting fails.
      var serviceConfigFilePath = FileSystemPath.Parse(System.IO.Path.GetTempFileName());

      try
      {
        var config = new UnityServiceConfigParameters
        {
          UnityPath = unityConfigurationParameters.Path,
          UnityArgs = unityConfigurationParameters.Arguments,
          ConnectionsFolderPath = myUnityCoverageServiceConnectionsFolder.FullPath,
          CoverageFilters = myUnityFiltersProvider.GetCoverageFilters(),
          AttributeFilters = myUnityFiltersProvider.GetAttributeFilters()
        };
        UnityServiceConfigFileWriter.Write(serviceConfigFilePath, config);

        var startInfo = new ProcessStartInfo
        {
          FileName = ourUnityServicePath,
          Arguments = UnityServiceProcessArgumentsBuilder.Build(serviceConfigFilePath, false, LoggingLevel.VERBOSE),
          CreateNoWindow = true,
          UseShellExecute = false
        };
        var process = new Process {StartInfo = startInfo};
        // The process object is not kept or waited on after starting.
        process.Start();

        myLogger.Verbose("Unity Coverage Service started");
      }
      catch (Exception ex)
      {
        myLogger.Error(ex, "Failed to start Unity Coverage Service");
        // CatchIgnore stops a failed delete from masking the original error, which has already
        // been logged.
        myLogger.CatchIgnore(() => serviceConfigFilePath.DeleteFile());
      }
    }

    public Task<bool> EnsureUnityCoverageServiceIsConnected(int unityEditorProcessId)
    {
      lock (myUnityCoverageServiceConnectionSync)
      {
        // Each call appends a continuation to the previous task on the guarded main thread
        // scheduler, so an attempt starts only after the earlier one has finished. A model that is
        // still bound and connected is reused at once; otherwise a new connection task is started,
        // and Unwrap flattens the nested task. Example: for two quick calls, the second usually
        // finds the first's connection and returns true.
        myUnityCoverageServiceConnectionTask = myUnityCoverageServiceConnectionTask
          .ContinueWith(_ =>
          {
            var serviceModel = myUnityCoverageServiceModel.Value;
            if (serviceModel is {IsBound: true} && serviceModel.Connected.Value)
              return Task.FromResult(true);
            else
              return myShellLocks.Tasks.StartNew(myLifetime, Scheduling.MainGuard, () => CreateUnityCoverageServiceConnectionTask(unityEditorProcessId));
          }, 
          // ensure only one connection attempt can happen at the same time
          myLifetime, TaskContinuationOptions.None, myShellLocks.Tasks.GuardedMainThreadScheduler).Unwrap();

        return myUnityCoverageServiceConnectionTask;
      }
    }

    public ISimpleSignal UnityCoverageServiceDisconnected { get; }

    public void AdviseOnCoverageResults(Lifetime lifetime, IRiderUnityCoverageResultsHandler coverageResultsHandler)
    {
      myUnityCoverageServiceModel.WhenNotNull(lifetime, (lt, model) =>
      {
        model.SnapshotDone.Advise(lt, s =>
        {
          var indexFile = FileSystemPath.TryParse(s);
          // Events that point to a missing file are dropped with a warning; valid ones reach the
          // handler through a task on the main guard.
          if (!indexFile.ExistsFile)
          {
            myLogger.Warn("SnapshotDone event received from Unity Coverage Service but snapshot index file doesn\'t exist: {0}", indexFile);
            return;
          }
          myShellLocks.Tasks.StartNew(myLifetime, Scheduling.MainGuard, () => coverageResultsHandler.OnSnapshotDone(indexFile));
        });

        model.LogDone.Advise(lt, s =>
        {
          var logFile = FileSystemPath.TryParse(s);
          if (!logFile.ExistsFile)
          {
            myLogger.Warn("LogDone event received from Unity Coverage Service but log file doesn\'t exist: {0}", logFile);
            return;
          }
          myShellLocks.Tasks.StartNew(myLifetime, Scheduling.MainGuard, () => coverageResultsHandler.OnLogDone(logFile));
        });

        model.Alert.Advise(lt, args =>
        {
          // Warn maps to Warn and every other severity maps to Info; unlike the file events, this
          // one calls the handler directly on the event's thread.
          var severity = args.Severity == AlertEventSeverity.Warn
            ? AlertSeverity.Warn
            : AlertSeverity.Info;
          coverageResultsHandler.OnAlert(args.Message, severity);
        });
      });
    }
  }
}
