/*
 * Sets up and runs a profiled .NET test run from the command line. The control kind providers
 * choose a control kind and write runsettings, which go into a temporary file. dotnet test then
 * runs the given project with that file, and the profiler API's log variable points at a log path.
 * Each logged profiler call is printed next to the test whose id it ends with. Two task runner
 * client controllers and the Unity controller are then driven through fixed callback sequences,
 * and Step shows the log lines each callback added. The three temporary files share one base name
 * and are deleted on every way out of Main.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.DotNetCoreTests;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.OutOfProcessStrategy;
using JetBrains.DataFlow;
using JetBrains.dotCover.UnitTesting.ClientController.New;
using JetBrains.dotTrace.UnitTesting.ClientController;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Api;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;

namespace UnitTestingControl
{
  /// <summary>
  /// Does the IDE's and the test runner's part for parts 009, 015, 012 and 017: lets the control kind providers
  /// settle a .NET test run and write its runsettings, runs the sample tests with them under dotnet test, and
  /// drives the client controllers with a runner's callbacks. Each shows what reached the profiler API.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Requires exactly two arguments, and the first must parse as a ControlKindProviderMode name
      // such as Coverage or Performance. The match is case-sensitive, because no ignoreCase
      // argument is given.
      if (args.Length != 2 || !Enum.TryParse(args[0], out ControlKindProviderMode mode))
      {
        Console.Error.WriteLine("usage: UnitTestingControl.exe Coverage|Performance <folder of a .NET xunit test project>");
        return 1;
      }

      // GetTempFileName creates an empty file, so the log exists before anything writes to it. The
      // other two paths reuse its name with new extensions, so tmp1A2.tmp gives tmp1A2.runsettings
      // and tmp1A2.trx.
      var log = Path.GetTempFileName();
      var runSettingsFile = Path.ChangeExtension(log, ".runsettings");
      var trx = Path.ChangeExtension(log, ".trx");
      try
      {
        Console.WriteLine($"== {mode} launch of one .NET test run");
        var runSettings = WriteRunSettings(mode);
        File.WriteAllText(runSettingsFile, runSettings);
        Console.WriteLine("runsettings: " + runSettings);

        Console.WriteLine($"== dotnet test {args[1]} --settings {runSettingsFile}");
        // The exit code of dotnet test is kept for the end, so a failing run still goes on to
        // print the log and drive the controllers.
        var exitCode = RunTests(args[1], runSettingsFile, log, trx);
        // The test results name each test case id, which the coverage collector uses as group name.
        var testNames = XDocument.Load(trx).Descendants().Where(e => e.Name.LocalName == "UnitTest")
          .ToDictionary(e => (string) e.Attribute("id"), e => (string) e.Attribute("name"));
        Console.WriteLine("== calls of the in-process collector to the profiler API, in order");
        foreach (var line in File.ReadAllLines(log))
        {
          // The group is the last space-separated word of each log line. A line whose last word is
          // not a test id is printed without a test name.
          var group = line.Split(' ').Last();
          Console.WriteLine("  " + line + (testNames.TryGetValue(group, out var test) ? "   (test " + test + ")" : ""));
        }

        // Points this process's log variable at the same file the test run used, so Step can read
        // the lines added after each callback.
        Environment.SetEnvironmentVariable(MeasureProfiler.LogVariable, log);
        DriveTaskRunnerController(typeof(PerformanceTaskRunnerClientController), log);
        DriveTaskRunnerController(typeof(ReSharperTaskRunnerClientController), log);
        DriveUnityController(log);
        return exitCode;
      }
      finally
      {
        // File.Delete does not throw for a missing file, so the cleanup also holds when the run
        // stops before all three files exist.
        File.Delete(log);
        File.Delete(runSettingsFile);
        File.Delete(trx);
      }
    }

    /// <summary>
    /// The launch is registered with the composite provider before its stage changes, so the
    /// provider sees the move to ConfigureRunStrategy. Only after that are the run's settings read.
    /// </summary>
    private static string WriteRunSettings(ControlKindProviderMode mode)
    {
      var logger = Logger.GetLogger("UnitTestingControl");
      var dotNetCore = new DotNetCoreTestControlKindProvider(logger);
      var provider = new ControlKindProvider(new IStrategyBasedControlKindProvider[] {dotNetCore, new OutOfProcessControlKindProvider()}, logger);
      var launch = new VsTestLaunch();
      provider.RegisterLaunch(launch, mode);
      launch.StageStatus.Value = UnitTestLaunchStageStatus.ConfigureRunStrategy;

      // VsTestLaunch reports itself as its only run, so Single always finds exactly one.
      var run = launch.Runs.Single();
      var settings = provider.GetSettings(run);
      Console.WriteLine($"control kind of run '{run.Id}': {settings.ControlKind}");
      // The same DotNetCoreTestControlKindProvider that took part in the choice produces the
      // runsettings text for this run.
      return dotNetCore.ProcessRunSettings(run, "");
    }

    private static int RunTests(string project, string runSettingsFile, string log, string trx)
    {
      // The console logger gives the per-test lines that are filtered below, and the trx logger
      // writes the results file Main reads for test ids. UseShellExecute must be false both for
      // output redirection and for the added environment variable to apply.
      var startInfo = new ProcessStartInfo("dotnet", $"test \"{project}\" --settings \"{runSettingsFile}\" --logger \"console;verbosity=normal\" --logger \"trx;LogFileName={trx}\"")
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
      };
      startInfo.EnvironmentVariables[MeasureProfiler.LogVariable] = log;
      using (var process = Process.Start(startInfo))
      {
        string line;
        // Output is read to the end before WaitForExit, so the child cannot block on a full output
        // pipe. Only result, total and error lines are echoed.
        while ((line = process.StandardOutput.ReadLine()) != null)
        {
          var text = line.Trim();
          if (text.StartsWith("Passed ") || text.StartsWith("Failed ") || text.StartsWith("Total tests") || text.Contains("error"))
            Console.WriteLine("  " + text);
        }
        process.WaitForExit();
        return process.ExitCode;
      }
    }

    /// <summary>
    /// As the runner does: creates the controller from its type with the server, and calls it while a test
    /// assembly (a runner task, not meaningful) runs two fixtures of tests.
    /// </summary>
    private static void DriveTaskRunnerController(Type controllerType, string log)
    {
      Console.WriteLine($"== {controllerType.Name}: runner callbacks -> profiler API");
      // Activator needs a constructor that takes the server argument; a controller type without
      // one throws here.
      var controller = (ITaskRunnerClientController) Activator.CreateInstance(controllerType, new RemoteTaskServer());
      var assembly = new RemoteTask("SampleTests.dll", false);
      var arithmetic = new RemoteTask("SampleTests.ArithmeticTests", true);
      var adds = new RemoteTask("SampleTests.ArithmeticTests.Adds", true);
      var divides = new RemoteTask("SampleTests.ArithmeticTests.Divides", true);
      var strings = new RemoteTask("SampleTests.StringTests", true);
      var joins = new RemoteTask("SampleTests.StringTests.Joins", true);

      Step(log, "OnSessionStarted", controller.OnSessionStarted);
      Step(log, "OnTaskStarted " + assembly, () => controller.OnTaskStarted(assembly));
      // Callbacks nest the way a runner reports them. Each fixture starts, its tests start and
      // finish one after another, and then the fixture finishes; the assembly brackets both
      // fixtures and the session brackets everything, 14 steps in all.
      foreach (var (fixture, tests) in new[] {(arithmetic, new[] {adds, divides}), (strings, new[] {joins})})
      {
        Step(log, "OnTaskStarted " + fixture, () => controller.OnTaskStarted(fixture));
        foreach (var test in tests)
        {
          Step(log, "OnTaskStarted " + test, () => controller.OnTaskStarted(test));
          Step(log, "OnTaskFinished " + test, () => controller.OnTaskFinished(test));
        }
        Step(log, "OnTaskFinished " + fixture, () => controller.OnTaskFinished(fixture));
      }
      Step(log, "OnTaskFinished " + assembly, () => controller.OnTaskFinished(assembly));
      Step(log, "OnSessionFinished", controller.OnSessionFinished);
    }

    /// <summary>
    /// Tests are started by name, but OnTestFinished takes no argument, so each finish is paired
    /// with the preceding start by order alone.
    /// </summary>
    private static void DriveUnityController(string log)
    {
      Console.WriteLine($"== {nameof(UnityTestRunnerClientController)}: Unity test callbacks -> profiler API");
      var controller = new UnityTestRunnerClientController("session1");
      Step(log, "OnSessionStarted", controller.OnSessionStarted);
      foreach (var test in new[] {"Tests.PlayerMoves", "Tests.PlayerJumps"})
      {
        Step(log, "OnTestStarted " + test, () => controller.OnTestStarted(test));
        Step(log, "OnTestFinished", controller.OnTestFinished);
      }
      Step(log, "OnSessionFinished", controller.OnSessionFinished);
    }

    private static void Step(string log, string callback, Action action)
    {
      var before = File.ReadAllLines(log).Length;
      action();
      var calls = File.ReadAllLines(log).Skip(before).ToArray();
      Console.WriteLine($"  {callback,-50} -> {(calls.Length == 0 ? "-" : string.Join("; ", calls))}");
    }

    private class RemoteTaskServer : IRemoteTaskServer
    {
    }

    /// <summary>The IDE's launch of one .NET test run, whose runtime needs an in-process data collector.</summary>
    private class VsTestLaunch : IUnitTestLaunch, IUnitTestRun, IRuntimeEnvironment, IRequireInProcDataCollectorForProfiling,
      IOutOfProcessUnitTestRunStrategy, ILaunchOutput
    {
      public Lifetime Lifetime => Lifetime.Eternal;
      /// <summary>
      /// A settable property, so Main can move the stage and the provider that registered the
      /// launch can see the change.
      /// </summary>
      public IProperty<UnitTestLaunchStageStatus> StageStatus { get; } = new Property<UnitTestLaunchStageStatus>("StageStatus");
      /// <summary>
      /// The launch is its own single run, output, run strategy and runtime environment, so one
      /// object answers every interface a provider asks of the run.
      /// </summary>
      public IReadOnlyCollection<IUnitTestRun> Runs => new IUnitTestRun[] {this};
      public ILaunchOutput Output => this;
      public string Id => "SampleTests";
      public IUnitTestLaunch Launch => this;
      public IUnitTestRunStrategy RunStrategy => this;
      public IRuntimeEnvironment RuntimeEnvironment => this;
      public JetBrains.Util.Dotnet.TargetFrameworkIds.TargetFrameworkId TargetFrameworkId => JetBrains.Util.Dotnet.TargetFrameworkIds.TargetFrameworkId.Create("net10.0");
      public JetBrains.ProjectModel.ISolution Solution => null;
      public void Error(string message) => Console.Error.WriteLine(message);
    }
  }
}
