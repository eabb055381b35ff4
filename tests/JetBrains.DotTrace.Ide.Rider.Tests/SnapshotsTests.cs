/*
 * Checks the Rider snapshot list and snapshot tabs. Sessions whose snapshot files are on disk are
 * registered, the list is read once its timer-fed batches have arrived, and actions then open,
 * number, refuse or delete snapshots. Each test instance owns a unique temporary folder, and
 * Dispose removes that folder with everything in it. AddSession writes zero-filled files of a
 * chosen size and write time, so the test alone sets how rows sort by time and size.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using JetBrains.DotTrace.Features.SnapshotComponents;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.DotTrace.Ide.Rider.Actions;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Util;
using ProfilerFrontEnd;
using Xunit;

namespace JetBrains.DotTrace.Ide.Rider.Tests
{
  public class SnapshotsTests : IDisposable
  {
    /// <summary>
    /// A GUID without hyphens makes the folder unique to each test instance.
    /// </summary>
    private readonly string myFolder = Path.Combine(Path.GetTempPath(), "RiderSnapshotsTests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
      if (Directory.Exists(myFolder))
        Directory.Delete(myFolder, true);
    }

    /// <summary>
    /// Makes one folder per program under the test folder and registers a performance session with
    /// one module. It then adds each snapshot with the given byte count and a write time set by the
    /// minute, so a later minute sorts as newer.
    /// </summary>
    private SessionData AddSession(IdeShell ide, string program, string module, params (string File, int Size, int Minute)[] snapshots)
    {
      var folder = FileSystemPath.Parse(Path.Combine(myFolder, program));
      Directory.CreateDirectory(folder.FullPath);
      var session = new SessionData(folder, program + ".exe", new SessionConfiguration(ProfilingType.Performance,
        new ProfileConfiguration {Info = new PerformanceInfo()}), DateTime.UtcNow);
      session.Modules.Add(module);
      foreach (var (file, size, minute) in snapshots)
      {
        var path = folder.Combine(file);
        File.WriteAllBytes(path.FullPath, new byte[size]);
        File.SetLastWriteTimeUtc(path.FullPath, new DateTime(2025, 1, 1, 12, minute, 0, DateTimeKind.Utc));
        session.AddSnapshot(path, program + ".exe");
      }
      ide.Sessions.Register(session);
      return session;
    }

    // The list is fed in batches on a timer: waits until it holds the given number of rows, and its view order too.
    private static string[] Rows(IdeShell ide, int count)
    {
      var view = ide.Model.SnapshotsView.Value;
      // Polls every 50 ms for up to 10 seconds; if the count is never reached, the rows are
      // returned anyway and the caller's assertion fails.
      for (var waited = 0; (view.Items.Count != count || view.ViewToModelMap.Value?.Count != count) && waited < 10000; waited += 50)
        Thread.Sleep(50);
      return ide.SnapshotRows.Select(r => Path.GetFileName(r.Path)).ToArray();
    }

    [Fact]
    public void ListIsSortedNewestFirstAndFilteredBySolution() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      AddSession(ide, "App", "App.Core", ("a1.dtp", 10, 1), ("a2.dtp", 30, 3));
      AddSession(ide, "Tool", "Tool", ("t1.dtp", 20, 2));
      // The module match ignores case: app.core matches the App session's App.Core module but not
      // Tool.
      ide.SolutionSessions.SetSolutionModules(new[] {"app.core"});

      // Newest first by write minute: a2 at minute 3, t1 at minute 2, a1 at minute 1.
      Assert.Equal(new[] {"a2.dtp", "t1.dtp", "a1.dtp"}, Rows(ide, 3));
      var view = ide.Model.SnapshotsView.Value;
      Assert.Equal("App", ide.SnapshotRows[0].Application);
      Assert.Equal("30 bytes", ide.SnapshotRows[0].SizeText);

      // Filtering keeps only the App session's snapshots and is also stored in the settings.
      view.FilterBySolution.Value = true;
      Assert.Equal(new[] {"a2.dtp", "a1.dtp"}, Rows(ide, 2));
      Assert.True(ide.Settings.FilterSnapshotsBySolution.Value);

      view.FilterBySolution.Value = false;
      // The first key, descending, puts t1 ahead of both App rows, and the second key, ascending,
      // orders a1 before a2.
      view.SortKeys.Value = new[] {new SortKey(1, OrderBy.Descending), new SortKey(3, OrderBy.Ascending)};
      Assert.Equal(new[] {"t1.dtp", "a1.dtp", "a2.dtp"}, Rows(ide, 3));
    });

    [Fact]
    public void TabsOfOneApplicationAreNumbered() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      AddSession(ide, "App", "App", ("a1.dtp", 1, 1), ("a2.dtp", 1, 2), ("a3.dtp", 1, 3));
      Rows(ide, 3);
      var rows = ide.SnapshotRows;
      foreach (var row in rows)
        ide.Snapshots.Register(FileSystemPath.Parse(row.Path), new PerformanceSnapshot(new SnapshotCall("Main", "P", 10)).Read);

      // Two known ids and one unknown: only the two known snapshots open, the second gets #2 and
      // it becomes the active snapshot.
      new RiderOpenSnapshotFromList().Execute(ide.DataContext("SnapshotsList", rows[0].Id, rows[1].Id, "unknown"), () => { });
      Assert.Equal(new[] {"App", "App #2"}, ide.Model.OpenedSnapshots.Select(t => t.TabName.Value));
      Assert.Equal(rows[1].Path, ide.Model.OpenedSnapshotPath.Value);

      // Opening an open snapshot again selects its tab.
      new RiderOpenSnapshotFromList().Execute(ide.DataContext("SnapshotsList", rows[0].Id), () => { });
      // No new tab is added; the first tab becomes active instead.
      Assert.Equal(2, ide.Model.OpenedSnapshots.Count);
      Assert.Equal(rows[0].Path, ide.Model.OpenedSnapshotPath.Value);

      // A closed tab's number is taken again: the next is the highest in use plus one.
      ide.Model.CloseSnapshotByPathRequest.Fire(rows[1].Path);
      new RiderOpenSnapshotFromList().Execute(ide.DataContext("SnapshotsList", rows[2].Id), () => { });
      Assert.Equal(new[] {"App", "App #2"}, ide.Model.OpenedSnapshots.Select(t => t.TabName.Value));
      // The reused #2 tab now shows the third snapshot.
      Assert.Equal(rows[2].Path, ide.Model.OpenedSnapshots[1].Path);

      // A file opened from a dialog is named for the file.
      ide.Model.CloseSnapshotByPathRequest.Fire(rows[2].Path);
      // Opening from a dialog also counts one opening under the key rd in the statistics.
      ide.SnapshotManager.Activate(FileSystemPath.Parse(rows[2].Path), SnapshotOpeningScenario.Dialog);
      Assert.Equal(Path.GetFileName(rows[2].Path), ide.Model.OpenedSnapshots[1].TabName.Value);
      Assert.Equal(1, ide.Statistics.Opened["rd"]);
    });

    [Fact]
    public void TooManySnapshotsAreNotOpened() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      // One snapshot more than MaxSnapshotsToOpen, each written one minute later than the last.
      AddSession(ide, "App", "App", Enumerable.Range(1, MultipleSnapshotsActions.MaxSnapshotsToOpen + 1).Select(i => ($"s{i}.dtp", 1, i)).ToArray());
      Rows(ide, MultipleSnapshotsActions.MaxSnapshotsToOpen + 1);

      // Selecting every row goes over the limit, so nothing opens and a message box warns instead.
      new RiderOpenSnapshotFromList().Execute(ide.DataContext("SnapshotsList", ide.SnapshotRows.Select(r => r.Id).ToArray()), () => { });

      Assert.Empty(ide.Model.OpenedSnapshots);
      Assert.Contains("Too many snapshots", MessageBox.Shown.Last());
    });

    [Fact]
    public void RemovingASnapshotClosesItsTabAndDeletesIt() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      var session = AddSession(ide, "App", "App", ("a1.dtp", 1, 1), ("a2.dtp", 1, 2));
      Rows(ide, 2);
      var opened = session.Artifacts.First();
      ide.Snapshots.Register(opened.Path, new PerformanceSnapshot(new SnapshotCall("Main", "P", 10)).Read);
      // Opening the snapshot also sets the tracker's container, which is checked to be non-null
      // below.
      ide.SnapshotManager.Activate(opened, SnapshotOpeningScenario.Other);
      Assert.Single(ide.Model.OpenedSnapshots);
      var container = ide.SnapshotTracker.Value;
      Assert.NotNull(container);

      // Deleting an opened snapshot closes its tab, removes its file and drops its row from the
      // list.
      Assert.True(ide.Remover.TryDeleteSnapshot(opened));
      Assert.Empty(ide.Model.OpenedSnapshots);
      Assert.False(File.Exists(opened.Path.FullPath));
      Assert.Equal(new[] {"a2.dtp"}, Rows(ide, 1));

      // An unopened snapshot is deleted too.
      Assert.True(ide.Remover.TryDeleteSnapshot(session.Artifacts.Single()));
      Assert.Empty(Rows(ide, 0));
    });
  }
}
