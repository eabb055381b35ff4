/*
 * Walks the IdeShell through the front end's side of the profiler bridge in a fixed order, all
 * under one lifetime that ends when Main's lambda returns. Each step writes the model's properties
 * or fires its signals, as the front end would. It then reads back and prints what the host side
 * produced: started profiles in HostManager, the snapshot list's rows, opened tabs and built
 * controls. The steps depend on one another: Views uses the rows and files that SnapshotList
 * created, and Editor resets the OS and runtime that Profile left behind. Snapshot files are
 * written under the given folder, one subfolder per program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using JetBrains.Core;
using JetBrains.DotTrace.Features.ConverterComponents.Local;
using JetBrains.DotTrace.Features.SnapshotComponents;
using JetBrains.DotTrace.Ide.Rider.Actions;
using JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Features;
using JetBrains.DotTrace.DataStructures.Processing;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Profiler.Windows.Info;
using JetBrains.ReSharper.Host.Features.Toolset;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Util;

namespace ProfilerFrontEnd
{
  /// <summary>
  /// Does the IDE front end's part for the profiler's bridge: profile requests, a Unity request, the snapshot list,
  /// snapshot tabs, the views of a snapshot and the configuration editor. Argument: a folder for the snapshots
  /// (default: a new temporary one).
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // With no argument, the folder name takes the first 8 of the 32 hex digits of a new GUID in
      // its "N" form, so each run writes to a fresh folder.
      var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ProfilerFrontEnd-" + Guid.NewGuid().ToString("N").Substring(0, 8));
      Directory.CreateDirectory(folder);
      // The running assembly's path serves as the program to profile.
      var self = typeof(Program).Assembly.Location;
      // The lifetime ends when the lambda returns, which ends every component IdeShell built with
      // it.
      Lifetime.Using(lifetime =>
      {
        var ide = new IdeShell(lifetime, "Calculator", new MonoRuntime(FileSystemPath.Parse("/usr/bin/mono")));
        Profile(ide, self);
        Unity(ide);
        SnapshotList(ide, folder);
        Views(ide, folder);
        Editor(ide);
      });
      return 0;
    }

    private static void Profile(IdeShell ide, string self)
    {
      Console.WriteLine("== Profile requests");
      // Printed before and after the first request, to show whether a running profiling changes
      // it.
      Console.WriteLine("can start profiling: " + ide.Model.CanStartProfiling.Value);
      // The OS and runtime are set before each request; the second request switches the runtime to
      // Mono.
      ide.Model.OsAndRuntime.Value = new OsAndRuntime(Os.Linux, JetBrains.Rider.Model.Runtime.Net);
      // The first request targets the .dll beside the running assembly, uses its folder as the
      // working directory and passes project properties. PrintStarted then reads the configuration
      // the host was given.
      ide.Model.ProfileRequest.Fire(new DotTraceProfileRequest(Path.ChangeExtension(self, ".dll"), "--count 3", Path.GetDirectoryName(self), false,
        new List<EnvironmentVariable> {new EnvironmentVariable("DOTNET_gcServer", "1")},
        new ProjectProperties(RunnableProjectKind.DotNetCoreApplication, "net8.0", false, null)));
      PrintStarted(ide);
      Console.WriteLine("can start profiling while it runs: " + ide.Model.CanStartProfiling.Value);
      Console.WriteLine("active session: " + ide.Model.ActiveSession.Value?.WaitingForText.Value);

      ide.Model.OsAndRuntime.Value = new OsAndRuntime(Os.Linux, JetBrains.Rider.Model.Runtime.Mono);
      // The second request names the assembly itself, sets the flag the first request left false,
      // and passes no project properties.
      ide.Model.ProfileRequest.Fire(new DotTraceProfileRequest(self, "--count 3", Path.GetDirectoryName(self), true,
        new List<EnvironmentVariable> {new EnvironmentVariable("MONO_ENV_OPTIONS", "--debug")}, null));
      PrintStarted(ide);
      Console.WriteLine("active session: " + ide.Model.ActiveSession.Value?.WaitingForText.Value);
    }

    private static void Unity(IdeShell ide)
    {
      Console.WriteLine("== Unity requests");
      foreach (var version in new[] {"2017.4.1f1", "2019.2.5f1"})
      {
        // Taking the counts before firing lets the loop tell a newly started profile and newly
        // shown messages from those of earlier requests.
        var started = ide.HostManager.StartedProfiles.Count;
        var shown = MessageBox.Shown.Count;
        ide.Model.UnityProfileRequest.Fire(new DotTraceUnityProfileRequest(version, null, "/opt/Unity/Editor/Unity", "-projectPath /work/Game"));
        Console.WriteLine($"Unity {version}: " + (ide.HostManager.StartedProfiles.Count > started ? "profiling started" : "not started"));
        foreach (var message in MessageBox.Shown.Skip(shown))
          Console.WriteLine("  message: " + message);
        // Checked again so that PrintStarted, which reads the last started profile, never prints
        // the profile of an earlier request.
        if (ide.HostManager.StartedProfiles.Count > started)
          PrintStarted(ide);
      }
    }

    /// <summary>The argument and environment of the last profiling the host started, from the configuration it got.</summary>
    private static void PrintStarted(IdeShell ide)
    {
      // Throws if no profile has been started yet, since Last needs an element. Missing elements
      // print as empty: an Argument with no children prints its type and nothing after the colon.
      // An environment item with Key A and Value 1 prints as A=1.
      var configuration = XElement.Parse(ide.HostManager.StartedProfiles.Last().ConfigurationXml);
      var argument = configuration.Element("Argument");
      Console.WriteLine("  " + argument?.Attribute("type")?.Value + ": " +
                        string.Join(", ", argument?.Elements().Select(e => e.Name + "=" + e.Value) ?? new string[0]));
      var environment = configuration.Element("CoreOptions")?.Element("AdditionalEnvironmentVariables")?.Elements()
        .Select(e => e.Element("Key")?.Value + "=" + e.Element("Value")?.Value);
      Console.WriteLine("  environment: " + string.Join(", ", environment ?? new string[0]));
    }

    private static void SnapshotList(IdeShell ide, string folder)
    {
      Console.WriteLine("== Snapshot list");
      // Each tuple is a file name, its size in bytes and its time in minutes relative to a fixed
      // base. Calculator-2, at -10, is newer than Calculator-1, at -60.
      AddSession(ide, folder, "Calculator", ProfilingType.Performance, new[] {"Calculator", "Calculator.Core"}, ("Calculator-1.dtp", 3000, -60), ("Calculator-2.dtp", 1200, -10));
      AddSession(ide, folder, "Benchmark", ProfilingType.Timeline, new[] {"Benchmark"}, ("Benchmark.dtt", 2_500_000, -30));
      // Of the two sessions, only Calculator lists Calculator.Core among its modules.
      ide.SolutionSessions.SetSolutionModules(new[] {"Calculator.Core"});
      PrintRows(ide, "all snapshots, newest first");
      ide.Model.SnapshotsView.Value.FilterBySolution.Value = true;
      PrintRows(ide, "filtered by the solution");
      ide.Model.SnapshotsView.Value.FilterBySolution.Value = false;
      // Assigning a new array replaces all sort keys; the title printed calls this order smallest
      // first.
      ide.Model.SnapshotsView.Value.SortKeys.Value = new[] {new SortKey(3, OrderBy.Ascending)};
      PrintRows(ide, "all snapshots, smallest first");
    }

    private static void AddSession(IdeShell ide, string folder, string program, ProfilingType type, string[] modules,
      params (string File, int Size, int MinutesAgo)[] snapshots)
    {
      var sessionFolder = FileSystemPath.Parse(Path.Combine(folder, program));
      Directory.CreateDirectory(sessionFolder.FullPath);
      // Timeline sessions get TimelineInfo, and every other type gets PerformanceInfo.
      var info = type == ProfilingType.Timeline ? (JetBrains.Profiler.Configuration.Info.IInfo) new TimelineInfo() : new PerformanceInfo();
      var session = new SessionData(sessionFolder, program + ".exe", new SessionConfiguration(type, new ProfileConfiguration {Info = info}), DateTime.UtcNow);
      foreach (var module in modules)
        session.Modules.Add(module);
      foreach (var (file, size, minutesAgo) in snapshots)
      {
        var path = sessionFolder.Combine(file);
        // The file is filled with zero bytes of the given size, so its real length matches the
        // tuple. The write time is set from a fixed base so the printed dates stay the same from
        // run to run.
        File.WriteAllBytes(path.FullPath, new byte[size]);
        File.SetLastWriteTimeUtc(path.FullPath, new DateTime(2025, 1, 1, 12, 0, 0, DateTimeKind.Utc).AddMinutes(minutesAgo));
        session.AddSnapshot(path, program + ".exe", program + ".exe --run");
      }
      // The session is registered only after its modules and snapshots are in place.
      ide.Sessions.Register(session);
    }

    private static void PrintRows(IdeShell ide, string title)
    {
      // Waiting four times that delay lets the list take in the last change before it is read.
      Thread.Sleep(400); // the list takes its rows in batches, 100 ms after a change
      Console.WriteLine(title + ":");
      foreach (var row in ide.SnapshotRows)
        Console.WriteLine($"  {row.Date:yyyy-MM-dd HH:mm}  {row.Application,-10} {row.SnapshotType,-9} {row.SizeText,-9} {Path.GetFileName(row.Path)}");
    }

    private static void Views(IdeShell ide, string folder)
    {
      Console.WriteLine("== Snapshot tabs");
      // Only the two Calculator snapshots get call trees below; the Benchmark row is left out.
      var rows = ide.SnapshotRows.Where(r => r.Application == "Calculator").ToList();
      foreach (var row in rows)
        ide.Snapshots.Register(FileSystemPath.Parse(row.Path), new PerformanceSnapshot(
          new SnapshotCall("Main", "Calculator.Program", 1000, false,
            new SnapshotCall("Add", "Calculator.Core.Adder", 600, false, new SnapshotCall("Parse", "System.Int32", 250, true)),
            new SnapshotCall("Print", "Calculator.Program", 300))).Read);
      var processed = FileSystemPath.Parse(Path.Combine(folder, "Processing.dtt"));
      // The pipe reports one warning yet finishes without errors, so the processing view has a
      // message to show.
      var processing = new ProcessingPipe();
      processing.Messages.Add(new ProcessingMessage(ProcessingMessageLevel.Warning, "Some events were lost"));
      processing.HasWarnings.Value = true;
      processing.FinishedNoErrors.Value = true;
      // Registered with a factory that builds the processor component for each lifetime it is
      // given.
      ide.Snapshots.Register(processed, lifetime => new object[] {new SnapshotProcessorComponent(processing)});

      // The user opens the two Calculator snapshots from the list, then one of them again, then a snapshot file.
      new RiderOpenSnapshotFromList().Execute(ide.DataContext("SnapshotsList", rows.Select(r => r.Id).ToArray()), () => { });
      new RiderOpenSnapshotFromList().Execute(ide.DataContext("SnapshotsList", rows[0].Id), () => { });
      // The third tab comes from the file itself, opened through the Dialog scenario.
      // Statistics.Opened counts openings by such reasons.
      ide.SnapshotManager.Activate(processed, JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions.SnapshotOpeningScenario.Dialog);
      foreach (var tab in ide.Model.OpenedSnapshots)
        Console.WriteLine($"tab \"{tab.TabName.Value}\": {Path.GetFileName(tab.Path)}, view: {Describe(tab.View.Value)}");
      Console.WriteLine("opened, by reason: " + string.Join(", ", ide.Statistics.Opened.Select(p => p.Key + "=" + p.Value)));

      Console.WriteLine("== Processing view");
      // The processing snapshot was opened last, so it is the last tab; the cast throws if its
      // view is anything else.
      var processingView = (BeProcessing) ide.Model.OpenedSnapshots.Last().View.Value;
      Print(processingView, "  ");

      Console.WriteLine("== Call tree view");
      // Selecting the tab for rows[0] must come first, because the next line reads the call tree
      // from the tracker's current snapshot.
      ide.Model.OpenedSnapshotPath.Value = rows[0].Path;
      var callTree = ide.SnapshotTracker.Value.GetComponent<RiderDotTraceCallTree>();
      Print(callTree.Data, "  ");

      Console.WriteLine("== Top methods view");
      // Any exception while the top methods are read is printed instead of ending the run.
      try
      {
        Print(ide.SnapshotTracker.Value.GetComponent<RiderDotTraceTopMethods>().Data, "  ");
      }
      catch (Exception e)
      {
        Console.WriteLine("  not built here: " + e.GetType().Name + ": " + e.Message);
      }

      Console.WriteLine("== Delete a snapshot");
      // First throws unless some session's artifact has exactly the path of rows[0]. The lines
      // after it show whether the file, its tab and its row are gone.
      var removed = ide.Remover.TryDeleteSnapshot(ide.Sessions.Sessions.SelectMany(s => s.Artifacts).First(a => a.Path.FullPath == rows[0].Path));
      Console.WriteLine("deleted: " + removed + ", file left: " + File.Exists(rows[0].Path));
      Console.WriteLine("tabs: " + string.Join(", ", ide.Model.OpenedSnapshots.Select(t => t.TabName.Value)));
      PrintRows(ide, "snapshot list");
    }

    private static void Editor(IdeShell ide)
    {
      Console.WriteLine("== Configuration editor");
      // Each change of OS, runtime or action below is followed by reading the templates or the
      // editor again.
      ide.Model.OsAndRuntime.Value = new OsAndRuntime(Os.Windows, JetBrains.Rider.Model.Runtime.Net);
      Console.WriteLine("templates: " + string.Join(", ", ide.Model.ConfigurationTemplates.Value));
      ide.Model.SelectedTemplate.Value = "Tracing";
      Print(ide.Model.ConfigurationEditor.Value, "  ");
      ide.Model.ConfigurationAction.Value = ProfilingAction.Attach;
      Console.WriteLine("attach templates: " + string.Join(", ", ide.Model.ConfigurationTemplates.Value));
      // Passing through null makes the second Tracing a change of value, so the editor is rebuilt
      // for Attach even if the property ignores a write of an equal value.
      ide.Model.SelectedTemplate.Value = null;
      ide.Model.SelectedTemplate.Value = "Tracing";
      // Only the last control of the editor's grid is printed here; the cast throws if the editor
      // is not a BeGrid.
      Print(((BeGrid) ide.Model.ConfigurationEditor.Value).Elements.Last().Control, "  ");
      ide.Model.OsAndRuntime.Value = new OsAndRuntime(Os.Linux, JetBrains.Rider.Model.Runtime.Net);
      ide.Model.ConfigurationAction.Value = ProfilingAction.Run;
      ide.Model.SelectedTemplate.Value = "SamplingLinuxExperimental";
      Print(ide.Model.ConfigurationEditor.Value, "  ");
    }

    private static string Describe(BeControl control) => control == null ? "(none)" : control.GetType().Name;

    /// <summary>Prints the controls built, one a line, nested ones indented.</summary>
    private static void Print(BeControl control, string indent)
    {
      // Containers are opened and only leaves print a line. BeSpanGrid rows are indented two more
      // spaces, and a null control prints nothing.
      switch (control)
      {
        case null:
          return;
        case BeGrid grid:
          foreach (var (element, _) in grid.Elements) Print(element, indent);
          return;
        case BeSpanGrid spanGrid:
          foreach (var row in spanGrid.Rows) foreach (var element in row) Print(element, indent + "  ");
          return;
        case BeToolbar toolbar:
          Console.WriteLine(indent + "toolbar: " + string.Join(" | ", toolbar.ToolbarItems));
          return;
        case BeBorder border:
          Print(border.Content.Value, indent);
          return;
        case BeSplitter splitter:
          Print(splitter.First, indent);
          Print(splitter.Second, indent);
          return;
        case BeProcessing processing:
          Print(processing.Actions, indent);
          Print(processing.Messages, indent);
          return;
        // The list case must stay above the plain BeTreeGrid case. A switch takes the first case
        // that matches, so swapping them would print every tree as a root.
        case BeTreeGrid tree when tree.Content.Value is System.Collections.IEnumerable items:
          Console.WriteLine(indent + "list " + tree.ControlId.Value + ":");
          foreach (var item in items)
            foreach (var row in tree.Present(Lifetime.Eternal, item).Controls)
              Console.WriteLine(indent + "  row: " + string.Join(" ", Leaves(row)));
          return;
        case BeTreeGrid tree:
          Console.WriteLine(indent + "tree " + tree.ControlId.Value + ", root: " + tree.Content.Value +
                            (tree.EmptyText.Value != null ? "  (empty text: " + tree.EmptyText.Value + ")" : ""));
          return;
        default:
          // A leaf prints its own text, marked when disabled and followed by its color when it has
          // one.
          Console.WriteLine(indent + control + (control.Enabled.Value ? "" : " (disabled)") + (control.Color != null ? " [" + control.Color + "]" : ""));
          return;
      }
    }

    /// <summary>
    /// Nested grids are flattened depth first. For example, a grid of a label and a grid of a and b
    /// gives the label's text, then a, then b.
    /// </summary>
    private static IEnumerable<string> Leaves(BeControl control) =>
      control is BeGrid grid ? grid.Elements.SelectMany(e => Leaves(e.Control)) : new[] {control.ToString()};
  }
}
