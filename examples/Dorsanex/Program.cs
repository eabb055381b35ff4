using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Armature;
using DORSANEX.Plugin.Assembler;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.IdeEvents;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using DORSANEX.Plugin.Presentation;
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.Application.Threading;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace Dorsanex.Example
{
  /// <summary>
  /// Does the IDE's part: creates the analysis scopes, starts a session for a run and shows the issues
  /// found over the thresholds. It also does the collector's part for that run: it streams the module,
  /// method and allocation events of a run of <see cref="Workload"/> into the session's file.
  /// Argument: the small object heap threshold, in MB, to lower to at the end (default 10).
  /// </summary>
  public static class Program
  {
    private const long MB = 1024 * 1024;

    public static int Main(string[] args)
    {
      var lowerSohThresholdMB = args.Length > 0 ? int.Parse(args[0]) : 10;
      using (var lifetimeDefinition = new LifetimeDefinition())
      {
        var lifetime = lifetimeDefinition.Lifetime;

        // The IDE: the root scope with the shell's locks, the thresholds component, the scope of the build
        // configuration the run is made with.
        var scope = new DorsanexScope(lifetime, new BuildMonitor(), new ShellLocks());
        var thresholds = new ThresholdSettings();
        scope.Builder.Treat<ThresholdSettings>().AsInstance(thresholds);
        var configuration = (BuildConfigurationScope) scope.GetBuildConfigurationScope(
          new BuildConfigurationInfo {Identity = new BuildConfigurationId("Debug"), Name = "Debug"});
        var issues = configuration.Builder.Build<IActualIssuesService>();

        var started = configuration.StartSession(new ProcessInfo("Dorsanex.exe", Process.GetCurrentProcess().Id), false);
        Console.WriteLine("session {0} started, detach event '{1}'", started.SessionId, started.DetachEventName);

        var ready = new ManualResetEventSlim();
        issues.State.SubscribeFirst(lifetime, state => state == ProcessingState.Ready, _ => ready.Set());

        StreamRun(lifetime, started);
        if (!ready.Wait(TimeSpan.FromSeconds(60)))
        {
          Console.WriteLine("the session did not finish");
          return 1;
        }

        Print(issues, thresholds);
        Console.WriteLine();
        Console.WriteLine("lowering the {0} threshold to {1} MB", IssueType.TopSoh.Present(), lowerSohThresholdMB);
        thresholds.SetThreshold(IssueType.TopSoh, ThresholdSettings.MBToBytes(lowerSohThresholdMB));
        Print(issues, thresholds);
      }

      return 0;
    }

    private static void Print(IActualIssuesService issues, ThresholdSettings thresholds)
    {
      Console.WriteLine("thresholds: {0}", string.Join(", ",
        thresholds.Sink.Value.OrderBy(t => t.Key).Select(t => $"{t.Key.Present()} {ThresholdSettings.BytesToMBCeiling(t.Value)} MB")));
      foreach (var issue in issues.ActualIssues.OrderByDescending(i => i.Occurrence.TotalAmount))
      {
        var frame = issue.StackTrace.FirstUserFrame;
        var where = frame?.SequencePoint == null
          ? "no source"
          : $"{frame.Document.Path}:line {frame.SequencePoint.DocumentPosition.StartLine} column {frame.SequencePoint.DocumentPosition.StartColumn}";
        Console.WriteLine("issue {0}: {1}, {2} of {3} in {4}, at {5}", issue.IssueId, issue.Type.Present(),
          SizeText(issue.Occurrence.TotalAmount), IssueTypeNameConverter.Convert(issue.Occurrence.AllocatedTypeName, true),
          issue.Occurrence.MethodNameParts.Fqn, where);
      }
    }

    private static string SizeText(long bytes) => $"{bytes / (double) MB:0.0} MB";

    /// <summary>
    /// A run of the workload as the collector streams it: its two modules, the methods on the call
    /// stacks, the JIT's offsets of the allocating lines, and the sampled allocations.
    /// </summary>
    private static void StreamRun(Lifetime lifetime, StartedSessionInfo started)
    {
      var stream = new EventStreamWriter(lifetime, started.Handle);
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

    private sealed class BuildMonitor : IBuildMonitor
    {
      public ISimpleSignal BuildStartingSignal { get; } = new SimpleSignal("BuildStarting");
    }
  }
}
