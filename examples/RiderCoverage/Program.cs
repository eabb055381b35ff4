/*
 * Runs three demonstrations in a row against one RiderCoverageHost built over a new temporary
 * folder. The first builds and publishes a coverage tree, then reads it back through the front
 * end's calls. The second toggles host-process logging, and the third starts the Unity editor
 * under coverage and runs a test. All three share the host, so its registry, settings store and
 * protocol ends carry state from one step to the next. Results of asynchronous protocol and
 * process work are observed by polling with WaitUntil, not through callbacks, and disposing the
 * host at the end terminates the lifetime everything was built under.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Interactive.Core.PresentationState.Model;
using JetBrains.dotCover.RiderPlugin.Backend.Workspaces;
using JetBrains.dotCover.Shared.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.CoverageAnalysis;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.Rider.Model;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace RiderCoverage
{
  /// <summary>
  /// Does the IDE's and the front end's part around the coverage plugin: publishes a workspace holding a small coverage
  /// tree of its own and asks the front end's calls for nodes of it; starts the Unity editor under coverage through the
  /// Unity coverage service (its stand-in) and runs a test of the editor under the plugin's Unity extension; prints what
  /// the plugin's classes computed. Arguments: [node id to expand] [editor program] [editor arguments].
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Defaults to node 2, Game.Logic, whose only child #4 has children of its own, so the
      // default listing shows a "(has children)" mark; int.Parse throws on a non-numeric first
      // argument.
      var nodeToExpand = args.Length > 0 ? int.Parse(args[0]) : 2;
      // With no arguments the started program is /bin/sleep with argument 3, a process that exits
      // by itself after three seconds.
      var editor = args.Length > 1 ? args[1] : "/bin/sleep";
      var editorArguments = args.Length > 2 ? args[2] : "3";
      // The "N" format gives 32 hex digits without dashes, and the first eight of them make a
      // folder name unlikely to clash with another run's.
      var folder = Path.Combine(Path.GetTempPath(), "RiderCoverage." + Guid.NewGuid().ToString("N").Substring(0, 8));
      Directory.CreateDirectory(folder);
      // Disposing the host terminates the lifetime that the protocol ends, schedulers and plugin
      // components were created under.
      using (var host = new RiderCoverageHost(folder))
      {
        ShowCoverageTree(host, nodeToExpand);
        ShowHostProcessLogLevel(host);
        RunUnityTests(host, editor, editorArguments);
      }
      // Returns 0 even when a wait timed out, because WaitUntil results are only printed.
      return 0;
    }

    /// <summary>Kinds of the example's coverage tree.</summary>
    private static readonly NodeKind Solution = new NodeKind("Solution", 0), Assembly = new NodeKind("Assembly", 1),
      Namespace = new NodeKind("Namespace", 2), Type = new NodeKind("Type", 3), Method = new NodeKind("Method", 4);

    /// <summary>
    /// Builds a seven-node tree in an external workspace and opens a cumulative snapshot so it can
    /// be published. It then reads the tree back only through the front end's protocol calls.
    /// Finally it changes a front-end setting and checks that the change reached both the settings
    /// store and the workspace.
    /// </summary>
    private static void ShowCoverageTree(RiderCoverageHost host, int nodeToExpand)
    {
      // No notification sinks are passed, and the workspace comes back through the last out
      // parameter; the cast below holds because the registry is built over an
      // ExternalWorkspaceFactory.
      host.Registry.CreateWorkspace(new INotificationsSink[0], out _, out var created);
      var workspace = (ExternalWorkspace) created;
      // The percent uses integer division and truncates: 8 of 12 gives 800/12 = 66, 7 of 10 gives
      // 70, and 1 of 4 gives 25. A zero total gives 0 instead of dividing by zero, and a null
      // parent makes the node a root.
      void Node(int? parent, int id, string name, NodeKind kind, NodeModifier modifier, int total, int covered) =>
        workspace.AddCoverageTreeNode(parent == null ? null : new CoverageNodeId(parent.Value), new CoverageNodeId(id), name, kind, modifier,
          new CoverageDetails(total == 0 ? 0 : covered * 100 / total, total, covered));
      // Counts roll up through the tree: the solution's 12 total and 8 covered are the sums of its
      // assemblies' 10+2 and 7+1, and the type's 10 and 7 are its methods' 6+4 and 6+1.
      Node(null, 1, "Game", Solution, NodeModifier.None, 12, 8);
      Node(1, 2, "Game.Logic", Assembly, NodeModifier.None, 10, 7);
      Node(1, 3, "Game.Editor", Assembly, NodeModifier.None, 2, 1);
      Node(2, 4, "Game.Logic.Score", Namespace, NodeModifier.None, 10, 7);
      Node(4, 5, "Game.Logic.Score.ScoreBoard", Type, NodeModifier.Public, 10, 7);
      Node(5, 6, "Game.Logic.Score.ScoreBoard.Add(int)", Method, NodeModifier.Public, 6, 6);
      Node(5, 7, "Game.Logic.Score.ScoreBoard.Reset()", Method, NodeModifier.Private, 4, 1);
      // Waited on, so the snapshot exists before the front end is polled for it.
      workspace.OpenOrCreateCumulativeSnapshotAsync((host.Folder / "snapshot.utdcvr").FullPath, true, NullProgressId.Instance).Wait();
      var id = workspace.Id.ToString();
      // The front end's map is keyed by the workspace id string, and its snapshot value can arrive
      // after the entry, so both are polled; false is printed after 20 seconds without them.
      Console.WriteLine("workspace {0} published to the front end: {1}", id,
        RiderCoverageHost.WaitUntil(() => host.FrontEnd.Workspaces.ContainsKey(id) && host.FrontEnd.Workspaces[id].Snapshot.Value != null));

      var snapshot = host.FrontEnd.Workspaces[id].Snapshot.Value;
      var tree = snapshot.CoverageTree;
      // Each Sync call goes over the protocol and blocks until the back end answers; the root is
      // node 1, so its children are #2 and #3.
      var root = tree.GetRoot.Sync(Unit.Instance);
      Console.WriteLine("root: " + root);
      foreach (var child in tree.GetChildren.Sync(root.Id))
        Console.WriteLine("  child of #{0}: {1}", root.Id, child);
      Console.WriteLine("children of #{0}:", nodeToExpand);
      foreach (var child in tree.GetChildren.Sync(nodeToExpand))
        Console.WriteLine("  " + child + (tree.HasChildren.Sync(child.Id) ? " (has children)" : ""));
      // Node 7, Reset(), was added with no children, so this prints False.
      Console.WriteLine("#7 has children: " + tree.HasChildren.Sync(7));

      Console.WriteLine("front end's configuration: highlighting {0}, flatten namespaces {1}", snapshot.Configuration.HighlightingEnabled.Value,
        snapshot.Configuration.FlattenNamespaces.Value);
      // The change is made on the front end's end of the model and reaches the back end
      // asynchronously. The workspace's namespace grouping is therefore polled until it turns off,
      // and the stored setting is then read back to show the change landed there too.
      snapshot.Configuration.FlattenNamespaces.Value = true;
      RiderCoverageHost.WaitUntil(() => workspace.GroupingEnabled == false);
      Console.WriteLine("after the front end flattens namespaces: setting {0}, the workspace's namespace grouping {1}",
        host.Settings.GetValue((SnapshotPresentationSettings s) => s.FlattenNamespaces), workspace.GroupingEnabled);
    }

    /// <summary>
    /// The host-process parameters follow the EnableLogging setting as it changes: the log level is
    /// read before and after the flip in the same store, and "none" is printed for a null level.
    /// </summary>
    private static void ShowHostProcessLogLevel(RiderCoverageHost host)
    {
      Console.WriteLine("workspace host process log level with logging off: {0}", host.HostProcessParameters.LogLevel?.ToString() ?? "none");
      host.Settings.SetValue((RiderWorkspaceHostProcessSettings s) => s.EnableLogging, true);
      Console.WriteLine("workspace host process log level with logging on: {0}", host.HostProcessParameters.LogLevel?.ToString() ?? "none");
    }

    /// <summary>
    /// Prints the Unity filters, then has the front end request the editor under coverage and
    /// recovers the editor's process id from the service's connection file. It launches one test
    /// with the Unity strategy through the plugin's extension. Last, it prints the run's output,
    /// the newest workspace's log and the service's log.
    /// </summary>
    private static void RunUnityTests(RiderCoverageHost host, string editor, string editorArguments)
    {
      var filters = host.UnityFilters.GetCoverageFilters();
      Console.WriteLine("Unity coverage filters: include {0}", string.Join(", ", filters.IncludeFilters));
      Console.WriteLine("  exclude {0}", string.Join(", ", filters.ExcludeFilters));
      Console.WriteLine("  attribute filters {0}", string.Join(", ", host.UnityFilters.GetAttributeFilters().ExcludeFilters));

      // The front end asks for the editor under coverage; the plugin starts the service, which starts the editor.
      host.FrontEnd.UnityCoverageRequested.Fire(new RdDotCoverUnityConfigurationParameters(editor, editorArguments));
      // The folder may not exist until the service starts, so ExistsDirectory is checked on every
      // poll before listing, and the first *.txt file found is taken.
      var connectionsFolder = host.UnityConnectionsFolder;
      FileSystemPath connectionFile = null;
      RiderCoverageHost.WaitUntil(() => (connectionFile = connectionsFolder.ExistsDirectory
        ? connectionsFolder.GetChildFiles("*.txt").FirstOrDefault() : null) != null);
      if (connectionFile == null)
      {
        Console.WriteLine("the Unity coverage service left no connection file");
        return;
      }
      // The connection file is named after the editor's process id, so 12345.txt gives 12345;
      // int.Parse throws on any other name.
      var editorProcessId = int.Parse(connectionFile.NameWithoutExtension);
      Console.WriteLine("connection file {0}: {1}", connectionFile.Name, File.ReadAllText(connectionFile.FullPath));

      // A test of the editor's, run under coverage.
      var strategy = new RunViaUnityEditorStrategy {EditorProcessId = editorProcessId};
      var project = new Project("Game.Logic.Tests", "Game.Logic.Tests");
      // The element carries the same strategy object as the run, so both point at the editor's
      // process id.
      var test = new UnitTestElement(new UnitTestElementId(null, project, TargetFrameworkId.Create("net48"), "Game.Logic.Tests.ScoreBoardTests.Add"),
        UnitTestElementKind.Test, null) {RunStrategy = strategy};
      var launch = new UnitTestLaunch(host.Solution.GetLifetime(), "launch-1", host.Solution, null);
      var run = launch.AddRun("run-1", strategy, null, test);
      Console.WriteLine("the Unity extension applies to the run: " + host.UnityExtension.IsApplicable(run));
      var prepared = host.UnityExtension.PrepareForRun(run);
      // True only if preparation ran to completion within 30 seconds.
      Console.WriteLine("prepared for the run: " + (prepared.Wait(TimeSpan.FromSeconds(30)) && prepared.Status == System.Threading.Tasks.TaskStatus.RanToCompletion));

      var messages = ((LaunchOutput) launch.Output).Messages;
      // The run writes its output from other threads, under the list's lock.
      string[] Output() { lock (messages) return messages.ToArray(); }
      // Waits first for the editor's closing message, then for some workspace to log a raw
      // snapshot, so everything printed below is complete when read.
      RiderCoverageHost.WaitUntil(() => Output().Any(message => message.Contains("Unity Editor has been closed")));
      RiderCoverageHost.WaitUntil(() => host.WorkspaceFactory.Workspaces.Any(w => w.Log.Any(line => line.Contains("raw snapshot"))));
      Console.WriteLine("the run's output:");
      var output = Output();
      foreach (var message in output)
        Console.WriteLine("  " + message);
      // Last() takes the workspace the factory created most recently, which after the run is the
      // solution-coverage one.
      var solutionCoverageWorkspace = host.WorkspaceFactory.Workspaces.Last();
      Console.WriteLine("the solution-coverage workspace {0}: {1}", solutionCoverageWorkspace.Id, string.Join("; ", solutionCoverageWorkspace.Log));
      var logDone = output.FirstOrDefault(message => message.Contains("LogDone event received: "));
      if (logDone != null)
      {
        // The log path is everything after "received: ", so "LogDone event received: svc.log"
        // yields "svc.log".
        var logFile = logDone.Substring(logDone.IndexOf("received: ", StringComparison.Ordinal) + "received: ".Length);
        Console.WriteLine("the service's log:");
        foreach (var line in File.ReadAllLines(logFile))
          Console.WriteLine("  " + line);
      }
    }
  }
}
