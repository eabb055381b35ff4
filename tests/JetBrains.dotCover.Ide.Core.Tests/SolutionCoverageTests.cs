/*
 * Exercises the solution coverage layer of a CoverageHost that TestHost builds for each test:
 * binding to a workspace, recovery from a corrupt snapshot, coverage of continuous-testing and
 * coverage launches, the synchronizers that pass on filter, build, element and session changes,
 * notification sinks, mapping of runner ids to snapshot groups, the name of the data folder and
 * browser activation. Most assertions read the workspace's Log of text entries and poll it with
 * CoverageHost.WaitUntil rather than checking once, since the effects appear after the calls that
 * cause them. Each test holds its TestHost in a using block, so the host is disposed and its
 * temporary folder removed even when an assertion throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Coverage;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel.Caches;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest.v1;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTesting.MSTest.Provider.Execution;
using JetBrains.Util;
using Xunit;

namespace JetBrains.dotCover.Ide.Core.Tests
{
  public class SolutionCoverageTests
  {
    /// <summary>
    /// Expected snapshot folder under a host folder: Host/CoverageData/_Calc.&lt;hash&gt;/Snapshot,
    /// where the hash is StringUtil.GetPlatformIndependentHashCode of the full path of
    /// folder/Calc.sln. It can be called before the host exists, which the corrupt-snapshot test
    /// needs in order to seed files.
    /// </summary>
    private static string SnapshotFolder(string folder) =>
      Path.Combine(folder, "Host", "CoverageData", "_Calc." + StringUtil.GetPlatformIndependentHashCode(Path.Combine(folder, "Calc.sln")), "Snapshot");

    /// <summary>
    /// Same path for a running host, using its folder's full path so the hash input is the same
    /// string as in the overload above.
    /// </summary>
    private static string SnapshotFolder(TestHost test) => SnapshotFolder(test.Host.Folder.FullPath);

    [Fact]
    public void BindingCreatesTheCumulativeSnapshotInTheSolutionsDataFolder()
    {
      using (var test = new TestHost())
      {
        ExternalWorkspace bound = null;
        // Records the workspace handed to BoundToWorkspace; the Eternal lifetime keeps the handler
        // subscribed for the whole test.
        test.Host.WorkspaceController.BoundToWorkspace.Advise(Lifetime.Eternal, workspace => bound = (ExternalWorkspace) workspace);
        test.Bind();
        Assert.Same(test.Host.Workspace, bound);
        Assert.Equal(Path.Combine(SnapshotFolder(test), "snapshot.utdcvr"), bound.SnapshotIndexFile);
        Assert.Equal(SnapshotPersistenceMode.KeepInMemoryWithRemoteData, bound.PersistenceMode);
        // While the bound workspace is connected, the controller runs the action and returns true.
        Assert.True(test.Host.WorkspaceController.TryExecuteWithWorkspace(_ => { }));

        // Once the connection is lost the controller has no workspace to run on, and the next Bind
        // makes the factory create a second workspace.
        bound.LoseConnection();
        Assert.False(test.Host.WorkspaceController.TryExecuteWithWorkspace(_ => { }));
        test.Bind();
        Assert.Equal(2, test.Host.WorkspaceFactory.Workspaces.Count);
      }
    }

    [Fact]
    public void ACorruptSnapshotIsDeletedAndCreatedAgain()
    {
      // The callback runs before CoverageHost is created, so both snapshot files already hold
      // unreadable text when the host starts.
      using (var test = new TestHost(folder =>
      {
        Directory.CreateDirectory(SnapshotFolder(folder));
        File.WriteAllText(Path.Combine(SnapshotFolder(folder), "snapshot.utdcvr"), "garbage");
        File.WriteAllText(Path.Combine(SnapshotFolder(folder), "snapshot.data"), "garbage");
      }))
      {
        test.WaitForSnapshot();
        // An entry starting with "created" shows the snapshot was made anew rather than opened.
        Assert.True(CoverageHost.WaitUntil(() => test.Host.Workspace.Log.Any(entry => entry.StartsWith("created"))));
        // Only the index file is left: the unreadable data file has been deleted and not written
        // again.
        Assert.Equal(new[] {"snapshot.utdcvr"}, Directory.GetFiles(SnapshotFolder(test)).Select(Path.GetFileName));
        Assert.StartsWith(ExternalWorkspace.SnapshotHeader, File.ReadAllText(Path.Combine(SnapshotFolder(test), "snapshot.utdcvr")));
      }
    }

    [Fact]
    public void ContinuousTestingCoversRunsAndTakesPreloadedRunners()
    {
      using (var test = new TestHost())
      {
        // A fixture with one child test; the run below is given both elements.
        var fixture = TestHost.Element("T", UnitTestElementKind.TestContainer);
        var test1 = TestHost.Element("T.A", UnitTestElementKind.Test, fixture);
        var session = test.Host.Sessions.CreateSession("s", "S");
        session.Elements.Add(fixture);
        session.Elements.Add(test1);
        // Two launches in a row, each of which must get its own coverage.
        for (var runNumber = 1; runNumber <= 2; runNumber++)
        {
          var launch = new UnitTestLaunch(session.Lifetime, "l" + runNumber, test.Host.Solution, test.Host.ContinuousTestingHostProvider) {Session = session};
          var run = launch.AddRun("r" + runNumber, new TestHost.OutOfProcessStrategy(), null, fixture, test1);
          var controller = test.Host.ContinuousTestingHostProvider.CreateHostController(launch);
          // Evaluation.Uses equals the run number right after CreateHostController, so each host
          // controller created counts one use.
          Assert.Equal(runNumber, test.Host.Evaluation.Uses);
          controller.PrepareForRun(run).Wait();
          if (runNumber == 1)
          {
            // Before the first run, coverage info exists but this test has none, so it is reported
            // as missing.
            TestHost.Assert(CoverageHost.WaitUntil(() => test.Host.MissingCoverage.CoverageInfoExists.Value &&
                                                         test.Host.MissingCoverage.TestCoverageInfoIsMissing(session, test1)), "coverage missing before the run");
          }

          // A copy for the lambda: a for loop's variable is one variable shared by all iterations.
          var n = runNumber;
          controller.StartProcess(run, new ProcessStartInfo("/bin/true")).Wait();
          // The count of "added 1 raw snapshot" entries must reach n, one per run so far.
          TestHost.Assert(CoverageHost.WaitUntil(() => test.Host.Workspace.Log.Count(entry => entry.StartsWith("added 1 raw snapshot")) == n), "coverage of run " + n);
        }

        // Two runs give three profiler starts in this order, and /bin/true appears only once
        // although both runs pass it to StartProcess, so the second run's process is not started
        // through the profiler.
        Assert.Equal(3, test.Host.Profiler.Started.Count);
        Assert.Equal(new[] {"/bin/sh", "/bin/true", "/bin/sh"}, test.Host.Profiler.Started.Select(c => c.Executable));
        TestHost.Assert(CoverageHost.WaitUntil(() => !test.Host.MissingCoverage.TestCoverageInfoIsMissing(session, test1)), "coverage after the runs");
        // The workspace's session "s" maps the test's persistent id to true once its coverage is
        // in.
        Assert.True(test.Host.Workspace.Sessions["s"][test1.Id.ToPersistent()]);
      }
    }

    [Fact]
    public void SynchronizersApplyFilterChangesBuiltAssembliesAndRemovedElementsAndSessions()
    {
      using (var test = new TestHost())
      {
        // The project's third argument is the source file, whose path the "added assemblies"
        // entries report after each build.
        test.Host.Solution.AddProject(new JetBrains.ProjectModel.Project("Built", "Built", test.SourceFile));
        var element = TestHost.Element("T.A", UnitTestElementKind.Test);
        var session = test.Host.Sessions.CreateSession("s", "S");
        session.Elements.Add(element);
        // A second session, closed later to check that session removal reaches the workspace.
        var stale = test.Host.Sessions.CreateSession("old", "Old");
        test.Bind();
        // Solution-loaded and sessions-loaded both fire before the synchronizers send filters and
        // the list of kept sessions, which names both open sessions.
        test.Host.LoadTasks.OnSolutionLoaded();
        test.Host.Sessions.SessionsLoaded.Fire(JetBrains.Core.Unit.Instance);
        Assert.True(CoverageHost.WaitUntil(() => test.Host.Workspace.CoverageFilters != null && test.Host.Workspace.Log.Any(e => e.StartsWith("kept"))));
        Assert.Equal("kept sessions s, old", test.Host.Workspace.Log.Single(e => e.StartsWith("kept")));

        // "+Calc;*;*" is an enabled include filter for module Calc and any class; the workspace
        // must receive it parsed.
        test.Host.Settings.BindToContextTransient(ContextRange.ApplicationWide).SetValue((CoverageFilterSettings s) => s.CoverageFilters, "+Calc;*;*");
        Assert.True(CoverageHost.WaitUntil(() => test.Host.Workspace.CoverageFilters.IncludeFilters.Any(f => f.ModuleMask == "Calc" && f.ClassMask == "*" && f.IsEnabled)));

        // A build with errors and one without each add assemblies, which is why two entries are
        // expected.
        foreach (var errors in new[] {true, false})
        {
          test.Host.Builder.StartBuild(false);
          test.Host.Builder.FinishBuild(errors);
        }
        Assert.True(CoverageHost.WaitUntil(() => test.Host.Workspace.Log.Count(e => e == "added assemblies " + test.SourceFile.FullPath) == 2));

        // Removing an element and closing a session must each log a removal in the workspace.
        session.Elements.Remove(element);
        test.Host.Sessions.CloseSession(stale);
        Assert.True(CoverageHost.WaitUntil(() => test.Host.Workspace.Log.Contains("removed session old") &&
                                                 test.Host.Workspace.Log.Contains($"removed {element.Id.ToPersistent()} of session s")));
      }
    }

    [Fact]
    public void SuccessfulBuildsAfterACoveredSessionOfManyTestsAreAllAddedAndItsTestsThenMissCoverage()
    {
      // One covered run of 100 tests is followed by 20 successful builds.
      const int tests = 100, builds = 20;
      // The steps run on the thread pool so that the wait below can give up after 30 seconds.
      var steps = Task.Run(() =>
      {
        using (var test = new TestHost())
        {
          test.Host.Solution.AddProject(new JetBrains.ProjectModel.Project("Built", "Built", test.SourceFile));
          var session = test.Host.Sessions.CreateSession("s", "S");
          var elements = Enumerable.Range(0, tests).Select(i => TestHost.Element("T.Test" + i, UnitTestElementKind.Test)).ToArray();
          foreach (var element in elements)
            session.Elements.Add(element);
          var launch = new UnitTestLaunch(session.Lifetime, "l", test.Host.Solution, test.Host.CoverageHostProvider) {Session = session};
          var run = launch.AddRun("r", new TestHost.OutOfProcessStrategy(), null, elements);
          var controller = test.Host.CoverageHostProvider.CreateHostController(launch);
          controller.PrepareForRun(run).Wait();
          controller.StartProcess(run, new ProcessStartInfo("/bin/true")).Wait();
          TestHost.Assert(CoverageHost.WaitUntil(() => test.Host.Workspace.Log.Any(entry => entry.StartsWith("added 1 raw snapshot"))), "coverage of the run");
          for (var build = 0; build < builds; build++)
          {
            test.Host.Builder.StartBuild(false);
            test.Host.Builder.FinishBuild(false);
          }

          // Every build adds assemblies: 20 entries for 20 builds.
          TestHost.Assert(CoverageHost.WaitUntil(() => test.Host.Workspace.Log.Count(entry => entry.StartsWith("added assemblies")) == builds), "assemblies of every build");
          // After the builds, every one of the 100 tests is reported as missing coverage.
          TestHost.Assert(CoverageHost.WaitUntil(() => elements.All(element => test.Host.MissingCoverage.TestCoverageInfoIsMissing(session, element))),
            "every test missing coverage");
        }
      });
      // A deadlock holds the steps (and the host's disposal) for good: the test fails rather than hangs.
      Assert.True(steps.Wait(TimeSpan.FromSeconds(30)), "the builds and the coverage check finished");
    }

    [Fact]
    public void NotificationsAreCountedMirroredAndCleared()
    {
      using (var test = new TestHost())
      using (var lifetime = new LifetimeDefinition())
      {
        // The solution's notification sink; the session-level sink below mirrors its errors into
        // it.
        var sink = test.Host.NotificationsSink;
        // The same error added twice shows as one entry in the list below.
        sink.AddErrorNotification("broken");
        sink.AddErrorNotification("broken");
        // A warning that lasts as long as the lifetime; the operation below lasts until disposed,
        // and the next one until its task completes.
        sink.AddWarningNotification("odd", lifetime.Lifetime);
        var operation = sink.AddOperationNotification("Working");
        var running = new TaskCompletionSource<bool>();
        sink.AddOperationNotification("Waiting", running.Task);
        var session = test.Host.Sessions.CreateSession("s", "Session");
        // An error raised through the session's own sink, run under the host's locks; it is
        // mirrored with the session's title "Session" as a prefix.
        test.Host.Locks.ExecuteOrQueue("test", () => ((UnitTestSessionNotificationSinksRegistry) test.Host.Solution.GetComponent<IUnitTestSessionNotificationSinksRegistry>())
          .GetOrCreateNotificationsSink(session).AddErrorNotification("failed run"));
        // Entries are kind and text in order of addition; operation texts get "..." appended.
        Assert.Equal(new[] {"Error: broken", "Warning: odd", "Operation: Working...", "Operation: Waiting...", "Error: Session: failed run"},
          sink.Notifications.Select(n => n.First + ": " + n.Second));

        // Each entry is ended its own way: lifetime, dispose, task completion, then
        // ClearErrorsAndWarnings for the errors, leaving the list empty.
        lifetime.Terminate();
        operation.Dispose();
        running.SetResult(true);
        sink.ClearErrorsAndWarnings();
        Assert.True(CoverageHost.WaitUntil(() => sink.Notifications.Count == 0));

        // Closing the session and clearing errors and warnings leave a running operation in place.
        sink.AddOperationNotification("Ongoing");
        session.Close();
        sink.ClearErrorsAndWarnings();
        Assert.Equal("Operation: Ongoing...", sink.Notifications.Select(n => n.First + ": " + n.Second).Single());
      }
    }

    /// <summary>
    /// A runtime that requires an in-process data collector for profiling; the MSTest case below
    /// needs it to produce a group.
    /// </summary>
    private class InProcRuntime : IRuntimeEnvironment, IRequireInProcDataCollectorForProfiling
    {
      public JetBrains.Util.Dotnet.TargetFrameworkIds.TargetFrameworkId TargetFrameworkId => null;
    }

    /// <summary>
    /// Strategies with no members, passed to runs only so that their types select how group names
    /// are derived.
    /// </summary>
    private class MsTestStrategy : MsTestRunStrategyBase
    {
    }

    private class DotNetCoreStrategy : IDotNetCoreTestRunStrategy
    {
    }

    /// <summary>
    /// Carries only the Id that the MSTest mapping uses as a group name.
    /// </summary>
    private class MsTestCase
    {
      public Guid Id { get; } = new Guid("11111111-2222-3333-4444-555555555555");
    }

    [Fact]
    public void SnapshotGroupsMapToTheTestsByTheirRunnersIds()
    {
      using (var test = new TestHost())
      {
        // "A" gets a VSTest case with an explicit TestCase.Id; "B" has only source, executor URI
        // and fully qualified name.
        var withId = TestHost.Element("A", UnitTestElementKind.Test);
        var withoutId = TestHost.Element("B", UnitTestElementKind.Test);
        var testCaseA = new TestCase();
        testCaseA.Properties["TestCase.Id"] = "given-id";
        var testCaseB = new TestCase();
        testCaseB.Properties["TestCase.Source"] = "/nowhere/T.dll";
        testCaseB.Properties["TestCase.ExecutorUri"] = "executor://x/";
        testCaseB.Properties["TestCase.FullyQualifiedName"] = "N.T.B";
        test.Host.VsTestCases.Add(withId, testCaseA);
        test.Host.VsTestCases.Add(withoutId, testCaseB);
        var session = test.Host.Sessions.CreateSession("s", "S");
        var launch = new UnitTestLaunch(session.Lifetime, "l", test.Host.Solution, test.Host.CoverageHostProvider);
        var map = test.Host.GroupsInfo.GetRawSnapshotGroupNamesToElementIdsMap(launch.AddRun("r", new DotNetCoreStrategy(), null, withId, withoutId));
        // B's expected group name: SHA1 over the UTF-16 bytes of executor URI, source and fully
        // qualified name joined with nothing between them, with the first 16 of the 20 hash bytes
        // read as a Guid.
        var hash = SHA1.Create().ComputeHash(Encoding.Unicode.GetBytes("executor://x//nowhere/T.dllN.T.B"));
        // Keys follow the run's element order: A's given id, then B's derived Guid.
        Assert.Equal(new[] {"given-id", new Guid(hash.Take(16).ToArray()).ToString()}, map.Keys);
        Assert.Equal(withoutId.Id.ToPersistent(), map.Values.Last().Single());

        test.Host.MsTestCases.Add(withId, new MsTestCase());
        // Under MSTest with no runtime the map is empty; with the in-process runtime, the
        // MsTestCase Id becomes the only group name.
        Assert.Empty(test.Host.GroupsInfo.GetRawSnapshotGroupNamesToElementIdsMap(launch.AddRun("r2", new MsTestStrategy(), null, withId)));
        Assert.Equal("11111111-2222-3333-4444-555555555555",
          test.Host.GroupsInfo.GetRawSnapshotGroupNamesToElementIdsMap(launch.AddRun("r3", new MsTestStrategy(), new InProcRuntime(), withId)).Keys.Single());
      }
    }

    [Fact]
    public void TheDataFolderIsNamedForTheSolutionAndKeepsACacheIndex()
    {
      using (var test = new TestHost())
      {
        // Folder name as in SnapshotFolder: "_Calc." and the hash of the solution file's full
        // path.
        var name = "_Calc." + StringUtil.GetPlatformIndependentHashCode(test.Host.Solution.SolutionFilePath.FullPath);
        // The cache folder's suffix carries over: caches in Solution.00 give the bare name, and
        // caches in Solution.03 give name + ".03".
        foreach (var (cache, folder) in new[] {("Solution.00", name), ("Solution.03", name + ".03")})
          Assert.Equal(test.Host.Folder / "Host" / "CoverageData" / folder,
            new SolutionCoverageDataLocationProvider(test.Host.Solution, new SolutionCaches(test.Host.Folder / cache), test.Host.ApplicationHost).GetDirectory());
      }
    }

    [Fact]
    public void TheBrowserIsActivatedWhenACoverageLaunchEndsWithFailedTests()
    {
      using (var test = new TestHost())
      {
        // Counts activation requests across both launches.
        var activations = 0;
        test.Host.BrowserActivator.ActivationRequested.Advise(Lifetime.Eternal, () => activations++);
        var session = test.Host.Sessions.CreateSession("s", "S");
        // The first launch completes with no failed tests and the second with failed tests; only
        // the second activates the browser, so the count is 1.
        foreach (var failed in new[] {false, true})
        {
          var launch = new UnitTestLaunch(session.Lifetime, "l", test.Host.Solution, test.Host.CoverageHostProvider) {AreTestsFailed = failed};
          session.Launch.Value = launch;
          launch.StageStatus.Value = UnitTestLaunchStageStatus.Completed;
        }

        Assert.Equal(1, activations);
      }
    }
  }
}
