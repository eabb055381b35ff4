/*
 * Tests the plugin's Unity coverage path against a test host. The front end asks for Unity
 * coverage, and a connection file appears named by the editor's process id. A run with the editor
 * strategy is then prepared through that connection until a raw snapshot reaches the workspace and
 * its file is deleted. Other tests cover reading connection files, the errors when no service is
 * connected, and the config file and command line given to the service. They also cover the Unity
 * coverage filters and the watching of the editor's output assemblies. Run builds a one-test run
 * whose strategy decides whether the Unity extension applies.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Application.FileSystemTracker;
using JetBrains.Application.changes;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Ide.Core.Filtering.Model;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model;
using JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.SolutionCoverage;
using JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin;
using JetBrains.dotCover.UnityService.Parameters;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Features.SolutionBuilders;
using JetBrains.ProjectModel.Tasks;
using JetBrains.ReSharper.Host.Features.UnitTesting;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.Rider.Model;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;
using Newtonsoft.Json.Linq;
using RiderCoverage;
using Xunit;

namespace JetBrains.dotCover.RiderPlugin.Tests
{
  public class UnityTests
  {
    /// <summary>
    /// Wraps the single test Game.Tests.Add in a launch on the solution's lifetime with the given
    /// strategy. The strategy is cast, so it must implement IUnitTestRunStrategy. The run gets a
    /// HostController whose calls all complete at once.
    /// </summary>
    private static UnitTestRun Run(RiderCoverageHost host, object strategy)
    {
      var test = new UnitTestElement(new UnitTestElementId(null, new Project("Game.Tests", "Game.Tests"), TargetFrameworkId.Create("net48"), "Game.Tests.Add"),
        UnitTestElementKind.Test, null);
      var run = new UnitTestLaunch(host.Solution.GetLifetime(), "launch", host.Solution, null)
        .AddRun("run", (JetBrains.ReSharper.UnitTestFramework.Strategy.IUnitTestRunStrategy) strategy, null, test);
      run.HostController = new HostController();
      return run;
    }

    [Fact]
    public void EditorsTestRunIsCoveredThroughTheService()
    {
      using (var host = CoverageTreeTests.CreateHost())
      {
        // The parameters give a command and an argument that end on their own after a short time,
        // so the test can later wait for the editor-closed message.
        host.FrontEnd.UnityCoverageRequested.Fire(new RdDotCoverUnityConfigurationParameters("/bin/sleep", "2"));
        FileSystemPath connectionFile = null;
        // The connection file is named by a process id, so its name without extension becomes
        // EditorProcessId of the run's strategy.
        Assert.True(RiderCoverageHost.WaitUntil(() => (connectionFile = host.UnityConnectionsFolder.GetChildFiles("*.txt").FirstOrDefault()) != null));
        var run = Run(host, new RunViaUnityEditorStrategy {EditorProcessId = int.Parse(connectionFile.NameWithoutExtension)});

        Assert.True(host.UnityExtension.IsApplicable(run));
        // PrepareForRun returns a task. Wait rethrows its failure wrapped in an
        // AggregateException, which the failure tests below unwrap through InnerException.
        host.UnityExtension.PrepareForRun(run).Wait();
        var messages = ((LaunchOutput) run.Launch.Output).Messages;
        // The run writes its output from other threads, under the list's lock.
        string[] Output() { lock (messages) return messages.ToArray(); }
        // If the wait fails, the output gathered so far becomes the assertion message.
        Assert.True(RiderCoverageHost.WaitUntil(() => Output().Any(message => message.EndsWith("Unity Editor has been closed"))), string.Join("\n", Output()));
        // Some workspace must log one raw snapshot added to the unnamed session under the test's
        // id. Otherwise all workspace logs become the message.
        Assert.True(RiderCoverageHost.WaitUntil(() => host.WorkspaceFactory.Workspaces.Any(workspace =>
          workspace.Log.Contains("added 1 raw snapshot(s) to session '': Game.Tests.Add"))), string.Join("\n", host.WorkspaceFactory.Workspaces.SelectMany(w => w.Log)));
        // The snapshot path is the text after "received: " in the single SnapshotDone message. The
        // file is then deleted, which the next wait checks.
        var snapshotFile = Output().Single(message => message.Contains("SnapshotDone")).Split(new[] {"received: "}, StringSplitOptions.None)[1];
        Assert.True(RiderCoverageHost.WaitUntil(() => !File.Exists(snapshotFile)));
      }
    }

    [Fact]
    public void ConnectionFileIsReadAndMalformedOnesAreRefused()
    {
      // GetTempFileName creates the file; each case overwrites it and the test deletes it at the
      // end.
      var file = FileSystemPath.Parse(Path.GetTempFileName());
      // A valid file holds the process id and the port, separated by a comma.
      File.WriteAllText(file.FullPath, "1234,5678");
      Assert.True(ConnectionFileReader.TryReadConnectionFile(file, out var pid, out var port));
      Assert.Equal((1234, 5678), (pid, port));
      // A missing port, an empty file, and either part not being an integer all make
      // TryReadConnectionFile return false.
      foreach (var malformed in new[] {"1234", "", "pid,5678", "1234,port"})
      {
        File.WriteAllText(file.FullPath, malformed);
        Assert.False(ConnectionFileReader.TryReadConnectionFile(file, out _, out _));
      }
      file.DeleteFile();
    }

    [Fact]
    public void RunFailsWithoutAConnectedService()
    {
      using (var host = CoverageTreeTests.CreateHost())
      {
        // A run with another framework's strategy fails with an Incompatible message. An
        // editor-strategy run with no connected service fails with "Unity Editor is not
        // available".
        Assert.Contains("Incompatible", Assert.Throws<AggregateException>(() => host.UnityExtension.PrepareForRun(Run(host, new UnitTestRunStrategy())).Wait()).InnerException.Message);
        Assert.Equal("Unity Editor is not available",
          Assert.Throws<AggregateException>(() => host.UnityExtension.PrepareForRun(Run(host, new RunViaUnityEditorStrategy())).Wait()).InnerException.Message);

        // A malformed connection file, and one of a service that isn't running, are refused at once.
        Directory.CreateDirectory(host.UnityConnectionsFolder.FullPath);
        // This file holds a process id but no port, so EnsureUnityCoverageServiceIsConnected
        // answers false.
        File.WriteAllText((host.UnityConnectionsFolder / "4242.txt").FullPath, "4242");
        Assert.False(host.UnityController.EnsureUnityCoverageServiceIsConnected(4242).Result);
        // This file parses, but it names a service that is not running. Preparing the run fails,
        // and the error message starts with the coverage hint.
        File.WriteAllText((host.UnityConnectionsFolder / "4243.txt").FullPath, int.MaxValue + ",1");
        var run = Run(host, new RunViaUnityEditorStrategy {EditorProcessId = 4243});
        var error = Assert.Throws<AggregateException>(() => host.UnityExtension.PrepareForRun(run).Wait()).InnerException;
        Assert.StartsWith("To run code coverage analysis", error.Message);
        // The same message is also shown in a message box, after ": ", so the user sees exactly
        // what the task failed with.
        Assert.Contains(MessageBox.Shown, shown => shown.EndsWith(": " + error.Message));
      }
    }

    [Fact]
    public void ConfigAndArgumentsHoldTheRunsParameters()
    {
      var file = FileSystemPath.Parse(Path.GetTempFileName());
      // The writer stores the parameters as JSON under their property names. Filter sets keep
      // IncludeFilters and ExcludeFilters arrays, and an attribute filter puts the attribute name
      // in ClassMask.
      UnityServiceConfigFileWriter.Write(file, new UnityServiceConfigParameters
      {
        UnityPath = "/opt/Unity/Editor", UnityArgs = "-projectPath Game", ConnectionsFolderPath = "/tmp/connections",
        CoverageFilters = new CoverageFilterSet(new[] {new CoverageFilter("Game", "*", "*", "*")}, new[] {new CoverageFilter("Unity.*", "*", "*", "*")}),
        AttributeFilters = new AttributeFilterSet(new[] {new AttributeFilter("UnityEngine.TestTools.ExcludeFromCoverage")})
      });
      var config = JObject.Parse(File.ReadAllText(file.FullPath));
      Assert.Equal("/opt/Unity/Editor", (string) config["UnityPath"]);
      Assert.Equal("-projectPath Game", (string) config["UnityArgs"]);
      Assert.Equal("/tmp/connections", (string) config["ConnectionsFolderPath"]);
      Assert.Equal("Game", (string) config["CoverageFilters"]["IncludeFilters"][0]["ModuleMask"]);
      Assert.Equal("Unity.*", (string) config["CoverageFilters"]["ExcludeFilters"][0]["ModuleMask"]);
      Assert.Equal("UnityEngine.TestTools.ExcludeFromCoverage", (string) config["AttributeFilters"]["ExcludeFilters"][0]["ClassMask"]);

      var path = FileSystemPath.Parse("/tmp/a config.json");
      // A config path containing a space is quoted. With debug mode on and a level given,
      // -DebugMode, -EnableLogging and -LogLevel follow. With debug off and no level, only the
      // unquoted -ConfigFile remains.
      Assert.Equal("-ConfigFile=\"/tmp/a config.json\" -DebugMode -EnableLogging -LogLevel=VERBOSE",
        UnityServiceProcessArgumentsBuilder.Build(path, true, LoggingLevel.VERBOSE));
      Assert.Equal("-ConfigFile=/tmp/b.json", UnityServiceProcessArgumentsBuilder.Build(FileSystemPath.Parse("/tmp/b.json"), false, null));
      file.DeleteFile();
    }

    [Fact]
    public void UnityFiltersExcludeWhatTheyNameInUnitySolutionsOnly()
    {
      using (var host = CoverageTreeTests.CreateHost())
      {
        host.Solution.AddProject(new Project("Assembly-CSharp", "Assembly-CSharp"));
        // The Unity filters include the solution's project module and exclude the engine, editor,
        // runtime and test-framework modules by mask, each with wildcards for the remaining three
        // parts.
        var filters = host.UnityFilters.GetCoverageFilters();
        Assert.Equal(new[] {"Assembly-CSharp;*;*;*"}, filters.IncludeFilters.Select(f => f.ToString()));
        foreach (var module in new[] {"Unity.*", "UnityEditor*", "UnityEngine*", "Mono.*", "I18N*", "nunit.*", "netstandard", "mscorlib"})
          Assert.Contains(module + ";*;*;*", filters.ExcludeFilters.Select(f => f.ToString()));
        // Classes marked with the test tools' ExcludeFromCoverage attribute are the only attribute
        // exclusion.
        Assert.Equal(new[] {"UnityEngine.TestTools.ExcludeFromCoverage"}, host.UnityFilters.GetAttributeFilters().ExcludeFilters.Select(f => f.ClassMask));

        // The unit-testing filters are the Unity ones once the loaded solution has a project built by the editor.
        var outputs = new RiderAlternateProjectOutputProvider();
        var loadTasks = new SolutionLoadTasksScheduler();
        var unitTestingFilters = new RiderUnityUnitTestingFiltersProvider(host.Solution.GetLifetime(), host.Solution, new FilterSettingsManager(host.Solution.GetLifetime(), host.Settings),
          new SolutionAssemblyNamesTracker(host.Solution, host.Locks), loadTasks, outputs, host.UnityFilters, host.Locks);
        // The project gets an entry in the alternate outputs, here with a null path. Until the
        // solution-loaded tasks run, the provider still returns filters without Unity.*.
        outputs.OutputFiles[host.Solution.GetAllProjects().Single()] = null;
        Assert.DoesNotContain("Unity.*;*;*;*", unitTestingFilters.GetCoverageFilters().ExcludeFilters.Select(f => f.ToString()));
        // Once the load tasks run, the provider returns the Unity filters, including their single
        // attribute exclusion.
        loadTasks.OnSolutionLoaded();
        Assert.Contains("Unity.*;*;*;*", unitTestingFilters.GetCoverageFilters().ExcludeFilters.Select(f => f.ToString()));
        Assert.Single(unitTestingFilters.GetAttributeFilters().ExcludeFilters);
      }
    }

    [Fact]
    public void EditorsOutputAssembliesAreWatchedAndAddedToTheSnapshot()
    {
      using (var host = CoverageTreeTests.CreateHost())
      {
        var lifetime = host.Solution.GetLifetime();
        var project = new Project("Assembly-CSharp", "Assembly-CSharp");
        host.Solution.AddProject(project);
        // The output sits where the editor places script assemblies. An empty file is written so
        // the path exists before loading.
        var output = host.Folder / "Library" / "ScriptAssemblies" / "Assembly-CSharp.dll";
        Directory.CreateDirectory(output.Directory.FullPath);
        File.WriteAllText(output.FullPath, "");
        var outputs = new RiderAlternateProjectOutputProvider();
        outputs.OutputFiles[project] = output;
        var loadTasks = new SolutionLoadTasksScheduler();
        var tracker = new FileSystemTracker();
        // Building the synchronizer is all that is needed: it reacts through the lifetime, load
        // tasks and file tracker it is given.
        new RiderSolutionCoverageSnapshotAssembliesSynchronizer(lifetime, Logger.GetLogger("test"), host.Solution, new SolutionBuilder(lifetime),
          new UnitTestingFiltersProvider(lifetime, new FilterSettingsManager(lifetime, host.Settings), new SolutionAssemblyNamesTracker(host.Solution, host.Locks)),
          new ChangeManager(), host.Sessions, host.WorkspaceController, host.NotificationsSink, new SolutionCoverageThreading(lifetime, host.Locks), loadTasks,
          outputs, tracker, host.Locks);
        // Binding creates the single workspace whose log the test reads.
        host.WorkspaceController.BindToWorkspaceAsync(host.Registry).Wait();
        var workspace = host.WorkspaceFactory.Workspaces.Single();
        // After the solution loads, the output assembly is added exactly once, and the workspace
        // ignores target frameworks.
        loadTasks.OnSolutionLoaded();
        var added = "added assemblies " + output.FullPath;
        Assert.True(RiderCoverageHost.WaitUntil(() => workspace.Log.Count(line => line == added) == 1));
        Assert.True(workspace.IgnoreTargetFrameworks);

        // An ADDED and a CHANGED event for the same file lead to one more add, not two. The sleep
        // gives a late duplicate time to show before the count is checked again.
        tracker.OnFileChanged(new FileSystemChangeDelta(FileSystemChangeType.ADDED, output, output));
        tracker.OnFileChanged(new FileSystemChangeDelta(FileSystemChangeType.CHANGED, output, output));
        Assert.True(RiderCoverageHost.WaitUntil(() => workspace.Log.Count(line => line == added) == 2));
        System.Threading.Thread.Sleep(200);
        Assert.Equal(2, workspace.Log.Count(line => line == added));
      }
    }
  }

  /// <summary>The host's controller of a coverage run.</summary>
  public class HostController : ITaskRunnerHostController
  {
    /// <summary>
    /// Id of the controller attached to each run built by Run; its other calls finish at once and
    /// give no client controller.
    /// </summary>
    public string HostId => "Cover";
    public System.Threading.Tasks.Task PrepareForRun(IUnitTestRun run) => System.Threading.Tasks.Task.CompletedTask;
    public ClientControllerInfo GetClientControllerInfo(IUnitTestRun run) => null;
    public System.Threading.Tasks.Task StartProcess(IUnitTestRun run, System.Diagnostics.ProcessStartInfo startInfo) => System.Threading.Tasks.Task.CompletedTask;
  }

  /// <summary>A strategy of another test framework.</summary>
  public class UnitTestRunStrategy : JetBrains.ReSharper.UnitTestFramework.Strategy.IUnitTestRunStrategy
  {
  }
}
