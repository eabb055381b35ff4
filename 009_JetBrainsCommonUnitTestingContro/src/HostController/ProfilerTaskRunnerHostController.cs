using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Application.Processes;
using JetBrains.Application.Threading;
using JetBrains.ProfilingInstance;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;

namespace JetBrains.Common.UnitTesting.HostController
{
  /// <summary>
  /// The host controller of a profiling host: each run's test runner is started under the profiler instead of
  /// directly, and loads a client controller that tells the profiler when tests run.
  /// </summary>
  public abstract class ProfilerTaskRunnerHostController : ITaskRunnerHostController
  {
    private readonly IProcessStartInfoPatcher myProcessStartInfoPatcher;
    private readonly DependencyResolver myDependencyResolver;

    /// <summary>
    /// The runtime a run's tests execute in, as the profiler tells them apart: .NET Core before 3.1 differs from
    /// later ones, and the .NET Framework's tests run on Mono off Windows.
    /// </summary>
    public enum ClrEngine
    {
      Framework,
      NetCore20,
      NetCore31,
      Mono,
    }

    protected ProfilerTaskRunnerHostController(ILogger logger, IUnitTestLaunch launch, ProfilerPacketHandler profilerPacketHandler,
      IProcessStartInfoPatcher processStartInfoPatcher, IThreading threading, DependencyResolver dependencyResolver)
    {
      Logger = logger;
      Launch = launch;
      myProcessStartInfoPatcher = processStartInfoPatcher;
      myDependencyResolver = dependencyResolver;
    }

    protected ILogger Logger { get; }

    protected IUnitTestLaunch Launch { get; }

    public abstract string HostId { get; }

    /// <summary>
    /// The client controller that the runner of the run creates.
    /// </summary>
    protected abstract Type GetClientControllerType(IUnitTestRun run);

    /// <summary>
    /// Starts the runner, from the start info its run strategy made, under the profiler.
    /// </summary>
    protected abstract Task<IMeasureProfilingInstance> StartTaskRunnerProfiling(IUnitTestRun run, FileSystemPath runnerPath, string runnerCommandLineArgs,
      FileSystemPath workingDirectory, IDictionary<string, string> additionalEnvironment, Guid? chainProfiler, IUnitTestRunStrategy strategy);

    /// <summary>
    /// Starts the deployed Windows Store package that runs the tests under the profiler.
    /// </summary>
    protected abstract Task<IMeasureProfilingInstance> StartMetroTestsProfiling(IUnitTestRun run, string packageFullName);

    public Task PrepareForRun(IUnitTestRun run)
    {
      Logger.Trace($"Preparing run {run.Id} for {HostId}");
      return PrepareForRunCore(run);
    }

    /// <summary>
    /// Nothing is to be prepared for the profiler before the runner starts.
    /// </summary>
    protected virtual Task PrepareForRunCore(IUnitTestRun run) => Task.CompletedTask;

    public ClientControllerInfo GetClientControllerInfo(IUnitTestRun run)
    {
      var type = GetClientControllerType(run);
      if (type == null)
        return null;
      return new ClientControllerInfo(FileSystemPath.Parse(type.Assembly.Location), type.FullName, myDependencyResolver.GetDependencies(type.Assembly));
    }

    /// <summary>
    /// The task ends when the profiler has started the runner; it fails when the profiling can't start.
    /// </summary>
    public Task StartProcess(IUnitTestRun run, ProcessStartInfo startInfo)
    {
      if (run.RunStrategy is IMsTestMetroStrategy metroStrategy)
        return StartMetroTestsProfiling(run, metroStrategy.PackageFullName);

      startInfo = myProcessStartInfoPatcher.Patch(startInfo);
      var additionalEnvironment = GetAdditionalEnvironment(startInfo);
      var chainProfiler = TakeEnabledProfiler(additionalEnvironment);
      return StartTaskRunnerProfiling(run, FileSystemPath.Parse(startInfo.FileName), startInfo.Arguments, FileSystemPath.Parse(startInfo.WorkingDirectory),
        additionalEnvironment, chainProfiler, run.RunStrategy);
    }

    protected ClrEngine GetClrEngine(IUnitTestRun run)
    {
      var framework = run.RuntimeEnvironment.TargetFrameworkId;
      if (framework.IsNetFramework)
        return PlatformUtil.IsRunningUnderWindows ? ClrEngine.Framework : ClrEngine.Mono;
      if (framework.IsNetCoreApp)
        return framework.Version < new Version(3, 1) ? ClrEngine.NetCore20 : ClrEngine.NetCore31;
      throw new NotSupportedException($"Tests of {framework} don't run in a runtime of their own");
    }

    /// <summary>
    /// What the start info sets in the runner's environment besides what it inherits from this process.
    /// </summary>
    private static Dictionary<string, string> GetAdditionalEnvironment(ProcessStartInfo startInfo) =>
      startInfo.Environment.Where(variable => variable.Value != Environment.GetEnvironmentVariable(variable.Key))
        .ToDictionary(variable => variable.Key, variable => variable.Value);

    /// <summary>
    /// A profiler that the environment enables in the runner (another tool's, through the runtime's profiling
    /// variables) is taken out of it; the profiler loads it after itself instead.
    /// </summary>
    private static Guid? TakeEnabledProfiler(IDictionary<string, string> environment)
    {
      foreach (var prefix in new[] {"CORECLR_", "COR_"})
      {
        if (!environment.TryGetValue(prefix + "ENABLE_PROFILING", out var enabled) || enabled != "1" ||
            !environment.TryGetValue(prefix + "PROFILER", out var profiler) || !Guid.TryParse(profiler, out var chainProfiler))
          continue;
        environment.Remove(prefix + "ENABLE_PROFILING");
        environment.Remove(prefix + "PROFILER");
        return chainProfiler;
      }

      return null;
    }
  }
}
