/*
 * Drives the analysis plugin inside an IdeHost through the same model the front end uses: the
 * enable setting, run preparation, events streamed from the example program, and the memory tab's
 * grid, search box, type toggles, threshold spinners and grid actions. Each test builds and
 * disposes its own host and switches analysis on first, because preparing a run is refused while
 * it is off. Analysis results are awaited through WaitForAnalysis with a predicate on the status
 * bar state. RunWorkload returns a host whose analysis of the example's run has reached three
 * issues.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Dorsanex.Example;
using DORSANEX.Plugin.Actions;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Settings;
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Actions;
using JetBrains.Collections.Viewable;
using JetBrains.DORSANEX.Ide.Rider.Actions;
using JetBrains.Rd.Tasks;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using Microsoft.Win32.SafeHandles;
using Xunit;

namespace JetBrains.DORSANEX.Ide.Rider.Tests
{
  /// <summary>
  /// Part 026 as its entry point joins it in the IDE (the example's host): the front end drives it through
  /// the model, the collector streams the example's run of the workload (three issues over the thresholds:
  /// strings in the small object heap, a large byte array, a closure; and a list under the threshold).
  /// </summary>
  public class IdeGlueTests
  {
    /// <summary>
    /// Tooltip of the ready state.
    /// </summary>
    private const string Ready = "Dynamic program analysis is ready";
    /// <summary>
    /// Summary of the first row: 57344000 B / 1048576 is 54.69, shown as 54.7 MB.
    /// </summary>
    private const string SohSummary = "Small Object Heap Allocations: Allocated 54.7 MB(57344000 B) of type System.String at Dorsanex.Example.Workload.FormatLine";

    [Fact]
    public void SwitchingOnBuildsTheAnalysisAndSwitchingOffDropsIt()
    {
      using (var ide = new IdeHost())
      {
        // Switching on builds the thresholds tab; switching off clears the setting; switching on
        // again builds a new tab rather than reusing the old one.
        ide.SetEnabled(true);
        Assert.Equal(Ready, ide.FrontEnd.StatusBarState.Value.Tooltip);
        var thresholdsTab = ide.BackEnd.ThresholdsTab.Value;
        Assert.NotNull(thresholdsTab);

        ide.SetEnabled(false);
        Assert.Equal("Dynamic program analysis is disabled", ide.FrontEnd.StatusBarState.Value.Tooltip);
        Assert.False(ide.Settings.BindToContextLive(ide.Lifetime, ContextRange.ApplicationWide).GetValueProperty(ide.Lifetime, DorsanexSettings.IsEnabledExpr).Value);

        ide.SetEnabled(true);
        Assert.Equal(Ready, ide.FrontEnd.StatusBarState.Value.Tooltip);
        Assert.NotSame(thresholdsTab, ide.BackEnd.ThresholdsTab.Value);
      }
    }

    [Fact]
    public void PreparingARunStartsASessionThatTheRunStreamsInto()
    {
      using (var ide = new IdeHost())
      {
        ide.SetEnabled(true);
        // The prepared run names this test process's id and a handle to stream events into; its
        // detach event name is built from that handle.
        var run = ide.PrepareForRun("Debug");

        Assert.Equal(Process.GetCurrentProcess().Id, run.Pid);
        Assert.Equal("dorsanex.detach." + run.Handle, run.DetachEventName);
        // ownsHandle is false, so the SafeFileHandle wrapper does not close the host's handle.
        Program.StreamRun(ide.Lifetime, new SafeFileHandle(new IntPtr(run.Handle), false));
        // The example's workload yields three issues over the default thresholds.
        Assert.Equal(3, ide.WaitForAnalysis(state => state.IssuesCount == 3).IssuesCount);
      }
    }

    [Fact]
    public void DetachingASessionSetsItsDetachEvent()
    {
      using (var ide = new IdeHost())
      {
        ide.SetEnabled(true);
        var run = ide.PrepareForRun("Debug");
        // The named event already exists once the run is prepared.
        var detach = EventWaitHandle.OpenExisting(run.DetachEventName);

        ide.FrontEnd.DetachSession.Fire(new DetachSessionRequest("Debug", run.SessionId));
        Assert.True(detach.WaitOne(IdeHost.Timeout));
      }
    }

    [Fact]
    public void PreparingARunWhileSwitchedOffStartsNoSession()
    {
      using (var ide = new IdeHost())
      {
        ide.SetEnabled(true);
        ide.SetEnabled(false);
        var disabled = ide.FrontEnd.StatusBarState.Value;

        // The request faults with the disabled message and leaves the status bar state untouched.
        var error = Assert.Throws<RdFault>(() => ide.PrepareForRun("Debug"));
        Assert.Contains("Dynamic program analysis is disabled", error.Message);
        Assert.Same(disabled, ide.FrontEnd.StatusBarState.Value);
      }
    }

    [Fact]
    public void IndicatorFollowsTheIssueCountAndTheState()
    {
      using (var ide = new IdeHost())
      {
        ide.SetEnabled(true);
        var states = new BlockingCollection<StatusBarState>();
        // Records every status bar change, including short-lived in-progress states.
        ide.FrontEnd.StatusBarState.Change.Advise(ide.Lifetime, states.Add);
        var run = ide.PrepareForRun("Debug");
        // Only the list, under the small object heap's threshold.
        var stream = new EventStreamWriter(ide.Lifetime, new SafeFileHandle(new IntPtr(run.Handle), false));
        stream.Header(Process.GetCurrentProcess().Id);
        var workload = typeof(Workload).Assembly.Location;
        stream.ModuleLoad(1, workload, Guid.NewGuid(), System.IO.Path.ChangeExtension(workload, ".pdb"));
        var jit = new Jit(stream, workload);
        var lines = jit.Load(1, typeof(Workload).GetMethod(nameof(Workload.ReadLines)), 1);
        var main = jit.Load(1, typeof(Workload).GetMethod(nameof(Workload.Run)), 1);
        // Twenty ticks of 100 × 1024 bytes give 2048000 B, about 1.95 MB, all of one List type at
        // one stack.
        for (var i = 0; i < 20; i++)
          stream.AllocationTick(100 * 1024, false, "System.Collections.Generic.List`1[System.String]", lines, main);
        stream.StreamingFinished();
        // This is under the default threshold, so analysis ends with no issues.
        var none = ide.WaitForAnalysis();
        // Lowering the threshold to 1 MB re-analyses the streamed data, and the 1.95 MB list
        // becomes one issue.
        ide.Thresholds.SetThreshold(IssueType.TopSoh, ThresholdSettings.MBToBytes(1));
        var one = ide.WaitForAnalysis(state => state.IssuesCount == 1);

        // The first state with more than one icon is taken as the in-progress state.
        var inProgress = states.First(state => state.Icons.Count > 1);
        Assert.Equal(("Dynamic program analysis is in progress", 6), (inProgress.Tooltip, inProgress.Icons.Count));
        Assert.Equal(("Dynamic program analysis: 0 issues found", "DorsanexSuccess", 0), (none.Tooltip, none.Icons.Single().Name, none.IssuesCount));
        Assert.Equal(("Dynamic program analysis: 1 issues found", "DorsanexFails", 1), (one.Tooltip, one.Icons.Single().Name, one.IssuesCount));
      }
    }

    [Fact]
    public void SearchAndTypeTogglesFilterTheRows()
    {
      using (var ide = RunWorkload())
      {
        var tab = ide.BackEnd.MemoryTab.Value;
        // Row 0 is the small object heap issue, row 1 the large one and row 2 the closure.
        var grid = IdeHost.Find<BeTreeGrid>(tab);
        var search = IdeHost.Find<BeSearchBox>(tab);
        var lohToggle = IdeHost.Controls(tab).OfType<BeToggleButton>().Single(toggle => ((BeLabel) toggle.Content).Text.Value == IssueType.Loh.Present());
        grid.SelectRows(1);
        var lohSequencePoint = grid.CreateDataContext().GetData(DorsanexDataConstants.StackTrace).FirstUserFrame.SequencePoint.Id;

        // Searching for text matches only the byte array row.
        search.Text.Value = "byte";
        var byType = Types(grid);
        search.Text.Value = "";
        // With the search cleared, switching off the large object heap toggle hides only that row.
        lohToggle.IsChecked.Value = false;
        var toggledOff = Types(grid);
        // A sequence point's issues are all shown, whatever the toggles.
        search.Text.Value = "Sequence Point Id: " + lohSequencePoint;
        var bySequencePoint = Types(grid);
        // An id that no issue has and a non-numeric id both show nothing.
        search.Text.Value = "Sequence Point Id: 999999";
        var unknownSequencePoint = Types(grid);
        search.Text.Value = "Sequence Point Id: one";
        var notASequencePoint = Types(grid);

        Assert.Equal(new[] {"Large Object Heap Allocations"}, byType);
        Assert.Equal(new[] {"Small Object Heap Allocations", "Closure Allocations"}, toggledOff);
        Assert.Equal(new[] {"Large Object Heap Allocations"}, bySequencePoint);
        Assert.Empty(unknownSequencePoint);
        Assert.Empty(notASequencePoint);
      }
    }

    [Fact]
    public void ThresholdChangedInTheTabReachesTheThresholds()
    {
      using (var ide = RunWorkload())
      {
        // The spinner counts whole megabytes: 10 becomes MBToBytes(10), and the 19.5 MB list now
        // exceeds it as a fourth issue.
        ide.ThresholdSpinner(IssueType.TopSoh).Value.Value = 10;
        ide.WaitForAnalysis(state => state.IssuesCount == 4);
        // A threshold set from the settings side shows up in the spinner as 20.
        ide.Thresholds.SetThreshold(IssueType.Loh, ThresholdSettings.MBToBytes(20));

        Assert.Equal(ThresholdSettings.MBToBytes(10), ide.Thresholds.Sink.Value[IssueType.TopSoh]);
        Assert.Contains("19.5 MB | List<String> | Workload.ReadLines(Int32) | Small Object Heap Allocations", IdeHost.RowTexts(IdeHost.Find<BeTreeGrid>(ide.BackEnd.MemoryTab.Value)));
        Assert.Equal(20, ide.ThresholdSpinner(IssueType.Loh).Value.Value);

        // A threshold that is not a whole megabyte is shown rounded up and stays as stored.
        ide.Thresholds.SetThreshold(IssueType.Loh, ThresholdSettings.MBToBytes(20) + 1);
        Assert.Equal(21, ide.ThresholdSpinner(IssueType.Loh).Value.Value);
        Assert.Equal(ThresholdSettings.MBToBytes(20) + 1, ide.Thresholds.Sink.Value[IssueType.Loh]);
      }
    }

    [Fact]
    public void ActionsOfTheGridActOnTheSelectedIssue()
    {
      using (var ide = RunWorkload())
      {
        var tab = ide.BackEnd.MemoryTab.Value;
        var grid = IdeHost.Find<BeTreeGrid>(tab);
        var copy = new CopySummaryAction();
        // With no row selected, Update reports the action as unavailable.
        var nothingSelected = copy.Update(grid.CreateDataContext(), new ActionPresentation(), null);
        grid.SelectRows(0);
        var context = grid.CreateDataContext();
        var shown = new BlockingCollection<StacktraceRequest>();
        // Subscribed before the actions run, so the show request and the focus change are caught.
        ide.FrontEnd.StacktraceRequests.Advise(ide.Lifetime, shown.Add);
        var focused = 0;
        IdeHost.Find<BeSearchBox>(tab).Focus.Advise(ide.Lifetime, () => focused++);

        copy.Execute(context, null);
        var summary = ide.Clipboard.Text;
        new CopySummaryWithCallStackAction().Execute(context, null);
        var withCallStack = ide.Clipboard.Text.Split(new[] {Environment.NewLine}, StringSplitOptions.None);
        new ShowStacktraceAction().Execute(context, null);
        new FindIssuesAction().Execute(context, null);

        Assert.False(nothingSelected);
        Assert.True(copy.Update(context, new ActionPresentation(), null));
        Assert.Equal(SohSummary, summary);
        // With the call stack, the copy is the summary, a blank line, then one frame per line,
        // innermost first; the fourth line ends with the statement's source position.
        Assert.Equal(new[] {SohSummary, "", "at System.String.Concat"}, withCallStack.Take(3));
        Assert.EndsWith("Workload.cs:line 24 column 7", withCallStack[3]);
        Assert.True(shown.TryTake(out var stacktrace, IdeHost.Timeout));
        Assert.Equal("String", stacktrace.TypeName);
        Assert.StartsWith("at String.Concat(String,String)" + Environment.NewLine + "at Workload.FormatLine(Int32) in ", stacktrace.Stacktrace);
        // Find issues focuses the tab's search box once.
        Assert.Equal(1, focused);
      }
    }

    /// <summary>
    /// The example's run, analysed: switched on, prepared, streamed, ready.
    /// </summary>
    private static IdeHost RunWorkload()
    {
      // The caller disposes the returned host.
      var ide = new IdeHost();
      ide.SetEnabled(true);
      var run = ide.PrepareForRun("Debug");
      Program.StreamRun(ide.Lifetime, new SafeFileHandle(new IntPtr(run.Handle), false));
      ide.WaitForAnalysis(state => state.IssuesCount == 3);
      return ide;
    }

    /// <summary>
    /// The issue type is the last |-separated cell of each row's text.
    /// </summary>
    private static string[] Types(BeTreeGrid grid) => IdeHost.RowTexts(grid).Select(row => row.Split('|').Last().Trim()).ToArray();
  }
}
