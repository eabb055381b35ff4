using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.DotNetCoreTests;
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling;
using JetBrains.dotTrace.UnitTesting.ClientController;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Options;
using JetBrains.ProfilingInstance;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.Util;
using ProfileUnitTests;
using Xunit;

namespace JetBrains.dotTrace.Ide.Core.UnitTesting.Core.Tests
{
  public class PerformanceHostTests : IDisposable
  {
    private static readonly TimeSpan ourTimeout = TimeSpan.FromSeconds(20);
    private readonly LifetimeDefinition myShellLifetime = new LifetimeDefinition();
    private readonly List<MeasureProfilingInstance> myInstances = new List<MeasureProfilingInstance>();
    private readonly CountingEditor myEditor = new CountingEditor();
    private readonly Shell myShell;

    public PerformanceHostTests()
    {
      myShell = new Shell(myShellLifetime.Lifetime, _ =>
      {
        var instance = new MeasureProfilingInstance();
        lock (myInstances) myInstances.Add(instance);
        return instance;
      }, myEditor);
    }

    public void Dispose() => myShellLifetime.Terminate();

    private (HostLaunch, ITaskRunnerHostController) CreateLaunch(Lifetime lifetime, params string[] targetFrameworks)
    {
      var launch = new HostLaunch(lifetime, myShell.CreateSolution("Tests", new DotNetCoreTestControlKindProvider(Logger.GetLogger("Tests"))));
      for (var i = 0; i < targetFrameworks.Length; i++)
        launch.AddRun("run" + i, targetFrameworks[i]);
      var controller = myShell.HostProvider.CreateHostController(launch);
      launch.StageStatus.Value = UnitTestLaunchStageStatus.ConfigureRunStrategy;
      return (launch, controller);
    }

    private static Task Start(ITaskRunnerHostController controller, IUnitTestRun run)
    {
      var startInfo = new ProcessStartInfo("dotnet", "test Tests.csproj") {WorkingDirectory = "/tests"};
      startInfo.Environment["TESTS_VARIABLE"] = "1";
      controller.PrepareForRun(run).Wait(ourTimeout);
      return controller.StartProcess(run, startInfo);
    }

    /// <summary>
    /// A .NET test run is started under the profiler: the runner from its start info, as a .NET program, controlled
    /// through the API from its first process on, with the runner's environment; the runner loads the profiler's
    /// client controller; the launch counts as a use of the trial.
    /// </summary>
    [Fact]
    public void TestRunIsStartedUnderTheProfiler()
    {
      using (var lifetime = new LifetimeDefinition())
      {
        var (launch, controller) = CreateLaunch(lifetime.Lifetime, "net8.0");
        var run = launch.Runs.Single();
        Assert.Equal("Profile", controller.HostId);
        Assert.Equal(1, myShell.TrialUse.Uses);
        Assert.Equal(typeof(PerformanceTaskRunnerClientController).FullName, controller.GetClientControllerInfo(run).TypeName);

        Assert.True(Start(controller, run).Wait(ourTimeout));

        var configuration = myShell.Launcher.Started.Single();
        var argument = Assert.IsType<StandaloneArgument>(configuration.Argument);
        Assert.Equal((ClrEngine.NetCore, "dotnet", "test Tests.csproj", "/tests", true),
          (argument.ClrEngine, argument.FileName, argument.Arguments, argument.WorkingDirectory, argument.CreateNoWindow));
        var coreOptions = (CoreOptions) configuration.CoreOptions;
        Assert.Equal(ControlKind.Process, coreOptions.ControlKind);
        Assert.Equal(new[] {"TESTS_VARIABLE=1"}, coreOptions.AdditionalEnvironmentVariables.Select(v => v.Key + "=" + v.Value));
        Assert.Equal(ReprofileDisableReason.UnitTesting, configuration.HostOptions.ReprofileDisableReason);
      }
    }

    /// <summary>
    /// Off Windows the host is offered for .NET Framework tests (which run on Mono) and for .NET Core above 1.x; it is
    /// not offered where profiling can't start.
    /// </summary>
    [Fact]
    public void AvailabilityByTargetFrameworkAndSystem()
    {
      var provider = myShell.HostProvider;
      var expected = PlatformUtil.IsRunningUnderWindows ? HostProviderAvailability.Available : HostProviderAvailability.NotAvailable;
      Assert.Equal(HostProviderAvailability.Available, provider.GetAvailability(new TestElement("Tests", "net8.0")));
      Assert.Equal(HostProviderAvailability.Available, provider.GetAvailability(new TestElement("Tests", "netcoreapp2.1")));
      Assert.Equal(HostProviderAvailability.Available, provider.GetAvailability(new TestElement("Tests", "net48")));
      Assert.Equal(expected, provider.GetAvailability(new TestElement("Tests", "netcoreapp1.1")));

      myShell.CanStart.SetCanStart(false);
      Assert.Equal(HostProviderAvailability.NotAvailable, provider.GetAvailability(new TestElement("Tests", "net8.0")));
      Assert.Equal(HostProviderAvailability.NotAvailable, provider.GetAvailability());
    }

    /// <summary>
    /// The runs of a launch are profiled one at a time: the next starts when the profiler reports that the previous
    /// one finished. The settings are asked for once for the launch.
    /// </summary>
    [Fact]
    public void RunsAreProfiledOneAtATime()
    {
      using (var lifetime = new LifetimeDefinition())
      {
        var (launch, controller) = CreateLaunch(lifetime.Lifetime, "net8.0", "netcoreapp3.1");
        var runs = launch.Runs.ToArray();
        Assert.True(Start(controller, runs[0]).Wait(ourTimeout));
        var second = Start(controller, runs[1]);

        Assert.False(second.Wait(TimeSpan.FromMilliseconds(300)));
        Assert.Single(myInstances);
        myInstances[0].Finish(0);
        Assert.True(second.Wait(ourTimeout));
        Assert.Equal(2, myInstances.Count);
        Assert.Equal(1, myEditor.Calls);
      }
    }

    /// <summary>
    /// When the settings are cancelled, the launch's runs are not started, and the settings are not asked for again.
    /// </summary>
    [Fact]
    public void CancelledSettingsCancelTheLaunch()
    {
      myEditor.Cancel = true;
      using (var lifetime = new LifetimeDefinition())
      {
        var (launch, controller) = CreateLaunch(lifetime.Lifetime, "net8.0", "net8.0");
        var runs = launch.Runs.ToArray();
        Assert.Throws<AggregateException>(() => Start(controller, runs[0]).Wait(ourTimeout));
        Assert.Throws<AggregateException>(() => Start(controller, runs[1]).Wait(ourTimeout));

        Assert.Equal(1, myEditor.Calls);
        Assert.Empty(myInstances);
      }
    }

    /// <summary>
    /// Off Windows a .NET Framework run, which the host is offered for, is profiled on Mono.
    /// </summary>
    [Fact]
    public void FrameworkRunIsProfiledOnMonoOffWindows()
    {
      if (PlatformUtil.IsRunningUnderWindows)
        return;
      using (var lifetime = new LifetimeDefinition())
      {
        var (launch, controller) = CreateLaunch(lifetime.Lifetime, "net48");

        Assert.True(Start(controller, launch.Runs.Single()).Wait(ourTimeout));

        var argument = Assert.IsType<StandaloneArgument>(myShell.Launcher.Started.Single().Argument);
        Assert.Equal(ClrEngine.Mono, argument.ClrEngine);
      }
    }

    /// <summary>
    /// While a launch profiles its tests, its session is registered, so the host is not offered for a second launch
    /// until the first one ends.
    /// </summary>
    [Fact]
    public void NoSecondLaunchWhileOneRuns()
    {
      var first = new LifetimeDefinition(myShellLifetime.Lifetime);
      var (launch, controller) = CreateLaunch(first.Lifetime, "net8.0");
      Assert.True(Start(controller, launch.Runs.Single()).Wait(ourTimeout));

      Assert.Equal(HostProviderAvailability.NotAvailable, myShell.HostProvider.GetAvailability(new TestElement("Tests", "net8.0")));
      first.Terminate();
      Assert.Equal(HostProviderAvailability.Available, myShell.HostProvider.GetAvailability(new TestElement("Tests", "net8.0")));
    }

    /// <summary>
    /// The settings dialog: it is counted, and gives the configuration as it is or, when cancelled, nothing.
    /// </summary>
    private class CountingEditor : ProfileConfigurationEditorBase
    {
      public int Calls;
      public bool Cancel;

      public override ProfileConfiguration EditConfiguration(ProfileConfiguration inputConfiguration, string windowTitle,
        JetBrains.Common.Util.DataPipes.IDataProvider<bool> canLaunch, bool showArguments)
      {
        Calls++;
        return Cancel ? null : base.EditConfiguration(inputConfiguration, windowTitle, canLaunch, showArguments);
      }
    }
  }
}
