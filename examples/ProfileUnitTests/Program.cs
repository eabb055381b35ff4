/*
 * Builds a Shell whose launch callback keeps the ProcessProfilingInstance it creates, and
 * registers the shell's host provider with UnitTestHost. The steps then run in order: print
 * configurations, the can-start flag, availability and actions, then launch the tests and query
 * the zone activator. Launch runs the test project through the host controller, reads the single
 * configuration the launcher started with, waits for the profiled process and prints the
 * collector's log. The shell lifetime bounds every launch lifetime, and Main returns the test
 * process's exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.DotNetCoreTests;
using JetBrains.dotTrace.Ide.Core.UnitTesting.Core.Actions;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Api;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Profiler.Windows;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Profiler.Windows.Info;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.Util;
using RiderActivator = JetBrains.DotTrace.Ide.RiderActivator.Activators;

namespace ProfileUnitTests
{
  /// <summary>
  /// Does the IDE's part for parts 024, 019 and 005: creates the "Profile" unit-test host with the profiler's shell
  /// components, builds a run configuration from a user's and undoes it, shows the can-start flag and the host's
  /// availability, launches the given test project through the host controller, and asks the zone activator.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Exactly one argument naming an existing folder is required; otherwise the exit code is 1.
      if (args.Length != 1 || !Directory.Exists(args[0]))
      {
        Console.Error.WriteLine("usage: ProfileUnitTests.exe <folder of a .NET xunit test project>");
        return 1;
      }

      using (var shellLifetime = new LifetimeDefinition())
      {
        // Assigned only when the shell starts profiling, so Launch reads it through a delegate
        // after the process has started.
        ProcessProfilingInstance profiled = null;
        var shell = new Shell(shellLifetime.Lifetime, configuration =>
          profiled = new ProcessProfilingInstance(configuration, line => Console.WriteLine("  | " + line)));
        // Registered before anything asks the host provider for its availability.
        UnitTestHost.Instance.Register(shell.HostProvider);

        PrintConfigurations();
        PrintCanStart(shell);
        PrintAvailability(shell.HostProvider);
        PrintActions();
        var exitCode = Launch(shell, shellLifetime.Lifetime, Path.GetFullPath(args[0]), () => profiled);
        PrintActivator();
        return exitCode;
      }
    }

    private static void PrintConfigurations()
    {
      Console.WriteLine("== a unit-test run configuration built from the user's and undone again");
      // The user settings include manual control, a delayed start, child-process profiling, a
      // scope and a user variable. The output then shows which of these the unit-test
      // configuration overrides and which cleanup restores.
      var user = new ProfileConfiguration
      {
        HostParameters = new LocalHostParameters(),
        Info = new PerformanceInfo {StartImmediately = false},
        CoreOptions = new CoreOptions {ControlKind = ControlKind.Manual, AdditionalEnvironmentVariables = new[] {new KeyValueItem {Key = "USER_VARIABLE", Value = "1"}}},
        Argument = new StandaloneArgument {FileName = "app.exe", ProfileChildProcesses = true, Scope = new ScopeArgument()},
      };
      var testConfiguration = IdeProfilingConfiguration.CreateUnitTestConfiguration(
        new StandaloneArgument {FileName = "dotnet", Arguments = "test"}, ControlKind.Process, null,
        new Dictionary<string, string> {{"TEST_VARIABLE", "2"}}, new Guid("11111111-2222-3333-4444-555555555555"));
      var built = testConfiguration.BuildConfiguration(user);
      Console.WriteLine("user:  " + Describe(user));
      Console.WriteLine("built: " + Describe(built));
      // Cleanup is given both the built configuration and the user's one.
      Console.WriteLine("undone:" + Describe(testConfiguration.CleanupConfiguration(built, user)));
    }

    private static string Describe(ProfileConfiguration configuration)
    {
      // A CoreOptions of another type makes this cast throw. A null value passes through, and the
      // ?. operators below handle it.
      var coreOptions = (CoreOptions) configuration.CoreOptions;
      // Read from a PerformanceInfo or a TimelineInfo; for any other info type it is null and
      // prints as empty.
      var startImmediately = (configuration.Info as PerformanceInfo)?.StartImmediately ?? (configuration.Info as TimelineInfo)?.StartImmediately;
      var argument = configuration.Argument as StandaloneArgument;
      return $" {configuration.Info?.GetType().Name} start immediately={startImmediately}; control {coreOptions?.ControlKind}" +
             $"; environment {string.Join(",", coreOptions?.AdditionalEnvironmentVariables?.Select(v => v.Key + "=" + v.Value) ?? new string[0])}" +
             $"; chain profiler {coreOptions?.ChainProfiler}; reprofile disabled: {configuration.HostOptions?.ReprofileDisableReason}" +
             $"; argument {configuration.Argument?.GetType().Name} '{argument?.FileName} {argument?.Arguments}' child processes={argument?.ProfileChildProcesses}" +
             $" scope={(argument?.Scope == null ? "none" : "set")}";
    }

    private static void PrintCanStart(Shell shell)
    {
      Console.WriteLine("== can start profiling");
      Console.WriteLine("no session registered:   " + shell.CanStart.CanStart());
      var session = new SessionData();
      shell.Sessions.Register(session);
      Console.WriteLine("a session registered:    " + shell.CanStart.CanStart());
      shell.Sessions.TryDeleteSession(session);
      Console.WriteLine("the session deleted:     " + shell.CanStart.CanStart());
      shell.CanStart.SetCanStart(false);
      Console.WriteLine("the manual switch off:   " + shell.CanStart.CanStart());
      // The flag is switched back on so that the launch that follows is not blocked by this check.
      shell.CanStart.SetCanStart(true);
    }

    private static void PrintAvailability(IHostProvider hostProvider)
    {
      Console.WriteLine($"== availability of the host '{hostProvider.ID}' (running under Windows: {PlatformUtil.IsRunningUnderWindows})");
      // Each framework moniker is asked about through a test element named "Tests".
      foreach (var framework in new[] {"net10.0", "net48", "netcoreapp1.1"})
        Console.WriteLine($"test project of {framework,-14} {hostProvider.GetAvailability(new TestElement("Tests", framework))}");
    }

    private static void PrintActions()
    {
      Console.WriteLine("== actions and the host each runs tests with");
      var actions = new object[]
      {
        new ProfileTestsInCurrentContextAction(), new UnitTestProfileInAllTargetFrameworks(), new UnitTestSessionContextMenuProfileTestsFromContextAction(),
        new ProfileAllTestsFromCurrentSessionAction(), new ProfileAllTestsFromSolutionAction(),
      };
      foreach (var action in actions)
      {
        var type = action.GetType();
        var attribute = type.GetCustomAttribute<ActionAttribute>();
        var group = type.GetCustomAttribute<ActionGroupAttribute>();
        // The host provider is taken from whichever of these bases the action derives from. The
        // session run-all base exposes it through its descriptor, and an action that matches none
        // gives null.
        var host = (action as JetBrains.ReSharper.UnitTestFramework.Actions.UnitTestRunFromContextAction)?.HostProvider ??
                   (action as JetBrains.ReSharper.UnitTestFramework.Actions.UnitTestRunInAllTargetFrameworksBase)?.HostProvider ??
                   (action as JetBrains.ReSharper.UnitTestFramework.Actions.UnitTestRunSolutionActionsBase)?.HostProvider ??
                   (action as JetBrains.ReSharper.UnitTestFramework.Session.Actions.UnitTestSessionRunAllActionBase)?.HostProviderDescriptor?.Provider;
        // Id and Text come from ActionAttribute and, when there is none, from
        // ActionGroupAttribute.
        Console.WriteLine($"{attribute?.Id ?? group.Id,10} {attribute?.Text ?? group.Text,-42} -> {host?.ID}");
      }
    }

    private static int Launch(Shell shell, Lifetime shellLifetime, string project, Func<ProcessProfilingInstance> profiled)
    {
      Console.WriteLine("== a launch of " + project);
      // GetTempFileName creates an empty file. The run settings go to the same name with a
      // .runsettings extension, and both files are deleted in the finally block.
      var log = Path.GetTempFileName();
      var runSettingsFile = Path.ChangeExtension(log, ".runsettings");
      // The launch lifetime is nested in the shell's lifetime, so ending the shell also ends the
      // launch.
      using (var launchLifetime = new LifetimeDefinition(shellLifetime))
      {
        try
        {
          var dotNetCoreProvider = new DotNetCoreTestControlKindProvider(Logger.GetLogger("DotNetCoreTests"));
          var launch = new HostLaunch(launchLifetime.Lifetime, shell.CreateSolution(Path.GetFileName(project), dotNetCoreProvider));
          var run = launch.AddRun(Path.GetFileName(project), "net10.0");
          var controller = shell.HostProvider.CreateHostController(launch);
          Console.WriteLine($"host controller '{controller.HostId}' created; trial uses recorded: {shell.TrialUse.Uses}");
          // The stage is set to ConfigureRunStrategy before PrepareForRun is awaited.
          launch.StageStatus.Value = UnitTestLaunchStageStatus.ConfigureRunStrategy;
          controller.PrepareForRun(run).Wait();
          var clientController = controller.GetClientControllerInfo(run);
          Console.WriteLine($"client controller: {clientController.TypeName} from {clientController.CodeBase.Name}, with " +
                            string.Join(", ", clientController.AdditionalCodeBases.Select(p => p.Name)));
          // The run settings the provider makes for this run are written to the file that `dotnet
          // test` is given with --settings.
          var runSettings = dotNetCoreProvider.ProcessRunSettings(run, "");
          File.WriteAllText(runSettingsFile, runSettings);
          Console.WriteLine("runsettings: " + runSettings);

          var startInfo = new ProcessStartInfo("dotnet", $"test \"{project}\" --settings \"{runSettingsFile}\" --logger \"console;verbosity=normal\"")
          {
            WorkingDirectory = project,
          };
          // The collector writes its profiler API calls to this file, which is printed after the
          // process exits.
          startInfo.Environment[MeasureProfiler.LogVariable] = log;
          var started = controller.StartProcess(run, startInfo);
          started.Wait();
          // Single throws unless the launcher recorded exactly one started configuration.
          var configuration = shell.Launcher.Started.Single();
          Console.WriteLine("profiling started with:" + Describe(configuration));
          Console.WriteLine($"while it runs: can start {shell.CanStart.CanStart()}, availability {shell.HostProvider.GetAvailability()}");
          // The process comes from the instance the shell's callback created when profiling
          // started.
          var process = profiled().Process;
          process.WaitForExit();
          Console.WriteLine("== calls of the in-process collector to the profiler API, in order");
          foreach (var line in File.ReadAllLines(log))
            Console.WriteLine("  " + line);
          // The launch lifetime is terminated before the second can-start and availability line,
          // so that line shows the state after the launch has ended.
          launchLifetime.Terminate();
          Console.WriteLine($"the launch ended: can start {shell.CanStart.CanStart()}, availability {shell.HostProvider.GetAvailability()}");
          return process.ExitCode;
        }
        finally
        {
          File.Delete(log);
          File.Delete(runSettingsFile);
        }
      }
    }

    private static void PrintActivator()
    {
      Console.WriteLine("== the zone activator");
      var activator = new RiderActivator.Activator();
      // The zones the activator can switch on are the type arguments of its IActivate<T>
      // interfaces. The zones its marker requires come from the marker's IRequire<T> interfaces.
      var zones = ZoneArguments(typeof(RiderActivator.Activator), typeof(IActivate<>)).ToArray();
      var required = ZoneArguments(typeof(RiderActivator.ZoneMarker), typeof(IRequire<>)).ToArray();
      // The activator is queried twice, first with no zones on and then with exactly the required
      // zones on.
      foreach (var productZones in new[] {new Type[0], required})
      {
        // The shell asks an activator only where the zones its namespace's marker requires are on.
        var on = required.All(productZones.Contains)
          ? zones.Where(zone => (bool) typeof(IActivate<>).MakeGenericType(zone).GetMethod("ActivatorEnabled").Invoke(activator, null)).ToArray()
          : new Type[0];
        Console.WriteLine($"with the zones [{string.Join(", ", productZones.Select(z => z.Name))}] on, it switches on {on.Length}: " +
                          string.Join(", ", on.Select(z => z.Name)));
      }
    }

    /// <summary>
    /// Returns the type argument of each interface that closes the given generic definition; for
    /// example, IActivate&lt;A&gt; and IActivate&lt;B&gt; give A and B.
    /// </summary>
    private static IEnumerable<Type> ZoneArguments(Type type, Type genericInterface) =>
      type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface).Select(i => i.GetGenericArguments()[0]);
  }
}
