/*
 * Starts a test runner process under coverage profiling ahead of time, then links it to a unit
 * test run. The link happens once both the run id and the runner agent's connection are known. The
 * constructor picks a new Id, registers for agent-connected events, creates a symbols directory,
 * builds the coverage configuration and launches profiling. BindWithRun and
 * HandleAgentConnectedEvent may arrive in either order: each stores its half under mySyncObject,
 * and whichever sees both calls ContinueRun. myLifetimeDefinition ends when profiling finishes or
 * the constructor fails, and the listener and directory are registered on that lifetime.
 */
namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using JetBrains.Application.Progress;
  using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
  using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
  using JetBrains.dotCover.Workspace.Contract.Filtering;
  using JetBrains.Lifetimes;
  using JetBrains.Profiler.Configuration.Options;
  using JetBrains.Profiler.Host;
  using JetBrains.Profiler.Identities;
  using JetBrains.Profiler.Profile;
  using JetBrains.ProfilingInstance;
  using JetBrains.ReSharper.TaskRunnerFramework;
  using JetBrains.ReSharper.UnitTestFramework;
  using JetBrains.ReSharper.UnitTestFramework.Launch;
  using JetBrains.Util;
  using JetBrains.Util.Logging;

  internal class PreloadedCoverageTaskRunner : IPreloadedCoverageTaskRunner, IProfilerResultsHandler
  {
    /// <summary>
    /// Guards myBoundRunId and myRemoteChannel, which are written from BindWithRun and from the
    /// agent event callback.
    /// </summary>
    private readonly object mySyncObject = new object();
    private readonly TaskRunnerAgentEventsListenerInterceptor myAgentEventsListenerInterceptor;
    private readonly ILogger myLogger;
    /// <summary>
    /// Its lifetime carries the listener registration and the temporary symbols directory.
    /// </summary>
    private readonly LifetimeDefinition myLifetimeDefinition;
    private string myBoundRunId;
    private IRemoteChannel myRemoteChannel;

    public PreloadedCoverageTaskRunner(
      PreloadedCoverageTaskRunnerConfiguration runnerConfiguration,
      ITaskRunner taskRunner,
      IConfigurationFactory coverageConfigurationFactory,
      TaskRunnerAgentEventsListenerInterceptor agentEventsListenerInterceptor,
      IProfilerLauncher profilerLauncher,
      string logFolder)
    {
      this.myAgentEventsListenerInterceptor = agentEventsListenerInterceptor;
      this.myLogger = Logger.GetLogger(this.GetType());
      this.myLifetimeDefinition = Lifetime.Define(Lifetime.Eternal, (string) null, (Action<LifetimeDefinition>) null);
      try
      {
        this.Id = Guid.NewGuid().ToString();
        // The listener is registered before profiling starts, so a connection from the launched
        // process comes after it is in place.
        agentEventsListenerInterceptor.AddListener(this.myLifetimeDefinition.Lifetime, this.HandleAgentConnectedEvent);
        // One subdirectory per runner Id, so concurrent preloaded runners do not share a symbols
        // cache.
        this.SymbolSearchPath = TemporaryDirectoriesHelper.CreateTemporaryDirectory(this.myLifetimeDefinition.Lifetime, RelativePath.Empty.Combine("CoverageSymbolsCache").Combine(this.Id));
        ICoverageConfiguration coverageConfiguration = this.CreateCoverageConfiguration(taskRunner, coverageConfigurationFactory, runnerConfiguration, logFolder);
        this.ProfilingInstance = profilerLauncher.StartProfiling(coverageConfiguration, this, (ICustomProfilingViewer) null, (IHostUI) null, (IProgressIndicator) null);
        this.myLogger.Info<string, int?>("Created preloaded task runner {0}. Process Id: {1}", this.Id, this.ProfilingInstance.ProcessId);
      }
      catch (Exception)
      {
        // Ending the lifetime on failure releases the listener and temporary directory before the
        // exception is rethrown.
        this.myLifetimeDefinition.Terminate();
        throw;
      }
    }

    public IMeasureProfilingInstance ProfilingInstance { get; }

    public string SymbolSearchPath { get; }

    public string Id { get; }

    public void BindWithRun(string runId)
    {
      // After OnProfilingFinished has ended the lifetime, binding is refused.
      if (!this.myLifetimeDefinition.Lifetime.IsAlive)
        throw new ApplicationException("Test runner process is already stopped");
      this.myLogger.Info<string, string>("Bind preloaded task runner {0} with run {1}", this.Id, runId);
      lock (this.mySyncObject)
      {
        this.myBoundRunId = runId;
        // The agent has not connected yet; HandleAgentConnectedEvent will call ContinueRun with
        // this run id when it does.
        if (this.myRemoteChannel == null)
          return;
      }
      // Called outside the lock; only the stored values are read under it.
      this.myAgentEventsListenerInterceptor.ContinueRun(runId, this.myRemoteChannel);
    }

    private ICoverageConfiguration CreateCoverageConfiguration(
      ITaskRunner taskRunner,
      IConfigurationFactory coverageConfigurationFactory,
      PreloadedCoverageTaskRunnerConfiguration runnerConfiguration,
      string logFolder)
    {
      ICoverageConfiguration coverageConfiguration = coverageConfigurationFactory.CreateConfiguration(ConfigurationContext.ActivateStandalone);
      FileSystemPath executablePath = taskRunner.GetExecutablePath(runnerConfiguration.TargetFrameworkId, runnerConfiguration.TargetPlatform, PlatformMonoPreference.Native);
      // this.Id goes into the runner's command line, and HandleAgentConnectedEvent accepts only
      // events whose connectedId equals this Id.
      string commandLineArgs = taskRunner.GetCommandLineArgs(runnerConfiguration.TargetFrameworkId, this.Id, logFolder);
      FileSystemPath workingDirectory = taskRunner.GetWorkingDirectory(runnerConfiguration.TargetFrameworkId, runnerConfiguration.TargetPlatform, PlatformMonoPreference.Native);
      coverageConfiguration.SetStandaloneArgument(executablePath.FullPath, commandLineArgs, workingDirectory.FullPath, true, (ProcessFilterSet) null, true, false, false);
      coverageConfiguration.SetControlKindSettings(ControlKind.Profile, (string) null);
      coverageConfiguration.SetFinishProfilingAutomaticallyTimeout(1);
      coverageConfiguration.SetSymbolSearchPolicy(false, false, false);
      // The only symbol search path is the per-runner temporary directory created in the
      // constructor.
      coverageConfiguration.SetSymbolSearchPaths(new string[1]{ this.SymbolSearchPath });
      coverageConfiguration.SetAttributeFilters(runnerConfiguration.AttributeFilters);
      coverageConfiguration.SetFilters(runnerConfiguration.CoverageFilters);
      coverageConfiguration.SetUseNativeImages(runnerConfiguration.UseNgenImages);
      if (runnerConfiguration.AdditionalEnvironment != null)
        coverageConfiguration.SetAdditionalEnvironmentVariables(runnerConfiguration.AdditionalEnvironment.ToDictionary<Tuple<string, string>, string, string>(ev => ev.Item1, ev => ev.Item2));
      return coverageConfiguration;
    }

    private bool HandleAgentConnectedEvent(string connectedId, IRemoteChannel remoteChannel)
    {
      // Events for other runners return false; true means the event matched this runner's Id.
      if (connectedId != this.Id)
        return false;
      lock (this.mySyncObject)
      {
        this.myRemoteChannel = remoteChannel;
        // No run bound yet, so the channel is stored and BindWithRun will continue the run later.
        if (string.IsNullOrEmpty(this.myBoundRunId))
          return true;
      }
      this.myAgentEventsListenerInterceptor.ContinueRun(this.myBoundRunId, remoteChannel);
      return true;
    }

    /// <summary>
    /// The alert, connection, log and snapshot callbacks do nothing; only OnProfilingFinished
    /// reacts.
    /// </summary>
    public void OnHostAlert(AlertEventArgs args)
    {
    }

    public void OnCoreAlert(AlertEventArgs args, int processId, string executable)
    {
    }

    public void OnCoreConnected(CoreIdentity coreIdentity, ProfileeProcessInfo profileeProcessInfo)
    {
    }

    public void OnLogDone(LogDoneEventArgs args, ProfileeProcessInfo processInfo)
    {
    }

    public void OnSnapshotDone(
      SnapshotDoneEventArgs args,
      ProfileeProcessInfo processInfo)
    {
    }

    public void OnProfilingFinished(ExitCodeGetter exitCodeGetter)
    {
      this.myLogger.Info<string>("Preloaded task runner finished: {0}", this.Id);
      // Ending the lifetime removes the listener and releases the symbols directory, and later
      // BindWithRun calls throw.
      this.myLifetimeDefinition.Terminate();
    }
  }
}
