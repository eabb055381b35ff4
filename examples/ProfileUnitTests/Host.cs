using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using JetBrains.Application.Processes;
using JetBrains.Application.Threading;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.DotNetCoreTests;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.OutOfProcessStrategy;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.DataFlow;
using JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestHostProvider;
using JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestRunner;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.ProfilingInstance;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace ProfileUnitTests
{
  /// <summary>
  /// The shell's components of the profiler's unit-testing parts, made as the shell's container makes them: by their
  /// constructors, public or not.
  /// </summary>
  public class Shell
  {
    public Shell(Lifetime lifetime, Func<ProfileConfiguration, IMeasureProfilingInstance> startProfiling, IProfileConfigurationEditor editor = null)
    {
      Sessions = new SessionCollection(lifetime);
      CanStart = Create<CanStartProfiling>(lifetime, Sessions);
      ConfigurationManager = Create<ProfileConfigurationManagerBase>(Create<MetroAppUserModelIdHelper>(new HostManager()),
        editor ?? Create<ProfileConfigurationEditorBase>(), CanStart);
      Launcher = new SessionLauncher(Sessions, startProfiling);
      HostProvider = new PerformanceHostProvider(lifetime, Logger.GetLogger("Profile"), ConfigurationManager, Locks, Launcher, TrialUse,
        new DependencyResolver(), CanStart);
    }

    public ShellLocks Locks { get; } = new ShellLocks();
    public SessionCollection Sessions { get; }
    public CanStartProfiling CanStart { get; }
    public IProfileConfigurationManager ConfigurationManager { get; }
    public SessionLauncher Launcher { get; }
    public TrialUseTracker TrialUse { get; } = new TrialUseTracker();
    public PerformanceHostProvider HostProvider { get; }

    /// <summary>
    /// A solution with the components that the host provider takes from it for a launch.
    /// </summary>
    public Solution CreateSolution(string name, DotNetCoreTestControlKindProvider dotNetCoreProvider)
    {
      var solution = new Solution(name);
      var logger = Logger.GetLogger(name);
      solution.Register(new ProfilerPacketHandler());
      solution.Register(Locks);
      solution.Register(new ControlKindProvider(new IStrategyBasedControlKindProvider[] {dotNetCoreProvider, new OutOfProcessControlKindProvider()}, logger));
      solution.Register(new SolutionProcessStartInfoPatcher());
      return solution;
    }

    public static T Create<T>(params object[] arguments) =>
      (T) Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null);
  }

  /// <summary>
  /// The IDE's licensing, which counts the uses of a feature while it is evaluated. Plain: it counts.
  /// </summary>
  public class TrialUseTracker : IDotTraceEvaluationTrackerFacade
  {
    private int myUses;

    public int Uses => myUses;

    public void FireEntityUsed() => System.Threading.Interlocked.Increment(ref myUses);
  }

  /// <summary>
  /// The front end's session launcher, which registers a session for each launch that profiles tests until the launch
  /// ends, and the profiler core, which starts what a configuration names (given as a function).
  /// </summary>
  public class SessionLauncher : IUnitTestSessionLauncher
  {
    private readonly SessionCollection mySessions;
    private readonly Func<ProfileConfiguration, IMeasureProfilingInstance> myStartProfiling;

    public SessionLauncher(SessionCollection sessions, Func<ProfileConfiguration, IMeasureProfilingInstance> startProfiling)
    {
      mySessions = sessions;
      myStartProfiling = startProfiling;
    }

    public List<ProfileConfiguration> Started { get; } = new List<ProfileConfiguration>();

    public UnitTestProfileSession StartNewSession(Lifetime launchLifetime)
    {
      var session = new SessionData();
      launchLifetime.Bracket(() => mySessions.Register(session), () => mySessions.TryDeleteSession(session));
      return new UnitTestProfileSession(configuration =>
      {
        lock (Started) Started.Add(configuration);
        return myStartProfiling(configuration);
      });
    }
  }

  /// <summary>
  /// A profiling whose end is told by the caller, as the profiler core tells it.
  /// </summary>
  public class MeasureProfilingInstance : IMeasureProfilingInstance
  {
    private readonly List<IProfilerResultsHandler> myHandlers = new List<IProfilerResultsHandler>();

    public void AddProfilerResultsHandler(Lifetime lifetime, IProfilerResultsHandler handler)
    {
      lock (myHandlers) myHandlers.Add(handler);
    }

    public virtual void KillAllCores() => Finish(-1);
    public int? ProcessId => null;

    public void Finish(int exitCode)
    {
      IProfilerResultsHandler[] handlers;
      lock (myHandlers) handlers = myHandlers.ToArray();
      foreach (var handler in handlers)
        handler.OnProfilingFinished(() => exitCode);
    }
  }

  /// <summary>
  /// A profiled program started from a configuration's standalone argument and additional environment; its exit ends
  /// the profiling.
  /// </summary>
  public class ProcessProfilingInstance : MeasureProfilingInstance
  {
    public ProcessProfilingInstance(ProfileConfiguration configuration, Action<string> output)
    {
      var argument = (JetBrains.Profiler.Windows.Argument.StandaloneArgument) configuration.Argument;
      var startInfo = new ProcessStartInfo(argument.FileName, argument.Arguments)
      {
        WorkingDirectory = argument.WorkingDirectory,
        CreateNoWindow = argument.CreateNoWindow,
        UseShellExecute = false,
        RedirectStandardOutput = true,
      };
      foreach (var variable in ((JetBrains.Profiler.Configuration.Options.CoreOptions) configuration.CoreOptions).AdditionalEnvironmentVariables)
        startInfo.Environment[variable.Key] = variable.Value;
      Process = new Process {StartInfo = startInfo, EnableRaisingEvents = true};
      Process.OutputDataReceived += (_, e) =>
      {
        if (e.Data != null) output(e.Data);
      };
      Process.Exited += (_, __) => Finish(Process.ExitCode);
      Process.Start();
      Process.BeginOutputReadLine();
    }

    public Process Process { get; }

    public override void KillAllCores() => Process.Kill();
  }

  /// <summary>
  /// The IDE's launch of test projects, one run a project, each run out of process in a runtime of its target
  /// framework; a .NET run needs an in-process data collector to be profiled.
  /// </summary>
  public class HostLaunch : IUnitTestLaunch, ILaunchOutput
  {
    private readonly List<IUnitTestRun> myRuns = new List<IUnitTestRun>();

    public HostLaunch(Lifetime lifetime, ISolution solution)
    {
      Lifetime = lifetime;
      Solution = solution;
    }

    public Lifetime Lifetime { get; }
    public ISolution Solution { get; }
    public IProperty<UnitTestLaunchStageStatus> StageStatus { get; } = new Property<UnitTestLaunchStageStatus>("StageStatus");
    public IReadOnlyCollection<IUnitTestRun> Runs => myRuns;
    public ILaunchOutput Output => this;
    public List<string> Errors { get; } = new List<string>();

    public void Error(string message) => Errors.Add(message);

    public IUnitTestRun AddRun(string id, string targetFramework)
    {
      var framework = TargetFrameworkId.Create(targetFramework);
      var run = new Run(id, this, framework.IsNetCoreApp ? new InProcDataCollectorRuntime(framework) : new Runtime(framework));
      myRuns.Add(run);
      return run;
    }

    private class Run : IUnitTestRun, IOutOfProcessUnitTestRunStrategy
    {
      public Run(string id, HostLaunch launch, IRuntimeEnvironment runtime)
      {
        Id = id;
        Launch = launch;
        RuntimeEnvironment = runtime;
      }

      public string Id { get; }
      public Lifetime Lifetime => Launch.Lifetime;
      public IUnitTestLaunch Launch { get; }
      public IUnitTestRunStrategy RunStrategy => this;
      public IRuntimeEnvironment RuntimeEnvironment { get; }
    }

    private class Runtime : IRuntimeEnvironment
    {
      public Runtime(TargetFrameworkId targetFrameworkId)
      {
        TargetFrameworkId = targetFrameworkId;
      }

      public TargetFrameworkId TargetFrameworkId { get; }
    }

    private class InProcDataCollectorRuntime : Runtime, IRequireInProcDataCollectorForProfiling
    {
      public InProcDataCollectorRuntime(TargetFrameworkId targetFrameworkId) : base(targetFrameworkId)
      {
      }
    }
  }

  /// <summary>
  /// A test of the user's project, found by a test framework's provider that runs its tests with any host.
  /// </summary>
  public class TestElement : IUnitTestElement, IUnitTestProvider
  {
    public TestElement(string project, string targetFramework)
    {
      Name = project;
      Id = new UnitTestElementId(this, new Project(project, null, new ProjectProperties(ProjectKind.PHYSICAL)), TargetFrameworkId.Create(targetFramework));
    }

    public UnitTestElementId Id { get; }
    public string Name { get; }

    public bool IsSupported(IHostProvider hostProvider, IProject project, TargetFrameworkId targetFrameworkId) => true;
  }
}
