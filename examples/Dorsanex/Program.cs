using System;
using System.Diagnostics;
using System.Linq;
using DORSANEX.Plugin.Actions;
using DORSANEX.Plugin.Model;
using JetBrains.DORSANEX.Ide.Rider.Actions;
using JetBrains.Application.UI.Actions;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using Microsoft.Win32.SafeHandles;

namespace Dorsanex.Example
{
  /// <summary>
  /// Does the IDE's part: creates the solution's entry point of the analysis with the IDE's components,
  /// switches the analysis on and prepares a run as the front end does, and shows what the analysis
  /// found: the status bar, the issues tool window, a search in it, the summary an action copies and the
  /// issues after a threshold is lowered in the thresholds tab. It also does the collector's part for that
  /// run: it streams the module, method and allocation events of a run of <see cref="Workload"/> into the
  /// session's file. Argument: the small object heap threshold, in MB, to lower to at the end (default 10).
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      var lowerSohThresholdMB = args.Length > 0 ? int.Parse(args[0]) : 10;
      using (var ide = new IdeHost())
      {
        ide.SetEnabled(true);
        Console.WriteLine("status bar: {0}", ide.FrontEnd.StatusBarState.Value);
        var spinner = ide.ThresholdSpinner(IssueType.TopSoh);
        if (lowerSohThresholdMB < spinner.Minimum || lowerSohThresholdMB == spinner.Value.Value)
        {
          Console.Error.WriteLine(lowerSohThresholdMB < spinner.Minimum
            ? $"threshold {lowerSohThresholdMB} MB: the thresholds tab takes no less than {spinner.Minimum} MB"
            : $"threshold {lowerSohThresholdMB} MB: it is the current threshold, setting it changes nothing");
          return 2;
        }

        var run = ide.PrepareForRun("Debug");
        Console.WriteLine("session {0} prepared: handle {1} of process {2}, detach event '{3}'", run.SessionId, run.Handle, run.Pid, run.DetachEventName);
        StreamRun(ide.Lifetime, new SafeFileHandle(new IntPtr(run.Handle), false));
        var state = ide.WaitForAnalysis();
        Console.WriteLine("status bar: {0}, {1} issues", state, state.IssuesCount);

        var issues = ide.BackEnd.MemoryTab.Value;
        var grid = IdeHost.Find<BeTreeGrid>(issues);
        PrintRows("issues tool window", grid);

        var search = IdeHost.Find<BeSearchBox>(issues);
        search.Text.Value = "Byte";
        PrintRows("search 'Byte'", grid);
        search.Text.Value = "";

        grid.SelectRows(0);
        var sequencePoint = grid.CreateDataContext().GetData(DorsanexDataConstants.StackTrace).FirstUserFrame.SequencePoint.Id;
        search.Text.Value = "Sequence Point Id: " + sequencePoint;
        PrintRows($"search '{search.Text.Value}'", grid);
        search.Text.Value = "";

        grid.SelectRows(0);
        var copy = new CopySummaryWithCallStackAction();
        var context = grid.CreateDataContext();
        if (copy.Update(context, new ActionPresentation(), null))
          copy.Execute(context, null);
        Console.WriteLine("copied summary with call stack:");
        Console.WriteLine(ide.Clipboard.Text);

        Console.WriteLine("thresholds tab: {0} MB for {1}; lowered to {2} MB", spinner.Value.Value, IssueType.TopSoh.Present(), lowerSohThresholdMB);
        spinner.Value.Value = lowerSohThresholdMB;
        var before = state;
        state = ide.WaitForAnalysis(shown => shown.IssuesCount != before.IssuesCount);
        Console.WriteLine("status bar: {0}, {1} issues", state, state.IssuesCount);
        PrintRows("issues tool window", grid);

        ide.SetEnabled(false);
        Console.WriteLine("status bar: {0}", ide.FrontEnd.StatusBarState.Value);
      }

      return 0;
    }

    private static void PrintRows(string title, BeTreeGrid grid)
    {
      Console.WriteLine("{0}:", title);
      foreach (var row in IdeHost.RowTexts(grid))
        Console.WriteLine("  " + row);
    }

    /// <summary>
    /// A run of the workload as the collector streams it: its two modules, the methods on the call
    /// stacks, the JIT's offsets of the allocating lines, and the sampled allocations.
    /// </summary>
    public static void StreamRun(Lifetime lifetime, SafeFileHandle handle)
    {
      var stream = new EventStreamWriter(lifetime, handle);
      stream.Header(Process.GetCurrentProcess().Id);

      var self = typeof(Workload).Assembly;
      var core = typeof(string).Assembly;
      stream.ModuleLoad(1, self.Location, Guid.NewGuid(), System.IO.Path.ChangeExtension(self.Location, ".pdb"));
      stream.ModuleLoad(2, core.Location, Guid.Empty, "");

      var methods = new Jit(stream, self.Location);
      var run = methods.Load(1, typeof(Workload).GetMethod(nameof(Workload.Run)), statement: 1);
      var counter = methods.Load(1, typeof(Workload).GetMethod(nameof(Workload.CreateCounter)), statement: 1);
      var image = methods.Load(1, typeof(Workload).GetMethod(nameof(Workload.LoadImage)), statement: 1);
      var lines = methods.Load(1, typeof(Workload).GetMethod(nameof(Workload.ReadLines)), statement: 1);
      var format = methods.Load(1, typeof(Workload).GetMethod(nameof(Workload.FormatLine)), statement: 1);
      var concat = methods.Load(2, typeof(string).GetMethod(nameof(string.Concat), new[] {typeof(string), typeof(string)}), statement: -1);

      const long tick = 100 * 1024;
      // A closure allocated for every counter made.
      for (var i = 0; i < 12; i++)
        stream.AllocationTick(tick, false, typeof(Workload).FullName + "+<>c__DisplayClass0_0", counter, run);
      // A large array.
      for (var i = 0; i < 110; i++)
        stream.AllocationTick(tick, true, "System.Byte[]", image, run);
      // Frequent small strings, made in the framework for a line of the workload.
      for (var i = 0; i < 560; i++)
        stream.AllocationTick(tick, false, "System.String", concat, format, run);
      // A list, allocated less than the small object heap threshold.
      for (var i = 0; i < 200; i++)
        stream.AllocationTick(tick, false, "System.Collections.Generic.List`1[System.String]", lines, run);
      stream.StreamingFinished();
    }
  }
}
