/*
 * End-to-end tests of the allocation analysis. Each test builds an AnalysisHost, starts a session,
 * writes a synthetic event stream into it (method loads, allocation ticks, then a
 * streaming-finished marker) and checks the output of one stage. The stages run from the raw
 * streaming provider through stack resolution, inspections, thresholds and cross-session matching
 * to the codebase filter and error logging. Handlers are advised on host.Lifetime before any
 * session begins, so no event of the stream is missed. Results arrive on callbacks, so tests block
 * on a ManualResetEventSlim or CountdownEvent bounded by AnalysisHost.Timeout and assert that the
 * wait succeeded, which turns a stalled pipeline into a failure instead of a hang.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Armature;
using Dorsanex.Example;
using DORSANEX.Plugin.Assembler;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Implementation.Inspector.Inspections;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;
using Xunit;
using AllocationTick = DORSANEX.Plugin.Implementation.Inspector.Inspections.AllocationTick;

namespace DORSANEX.Plugin.Tests
{
  public class AllocationAnalysisTests
  {
    /// <summary>
    /// The allocated type name the closure inspection must report for ticks whose top frame is
    /// CreateCounter; the inspection test passes it as the tick's type and compares the suspicion
    /// against it.
    /// </summary>
    private const string DisplayClass = "Dorsanex.Example.Workload+<>c__DisplayClass0_0";

    [Fact]
    public void StreamIsParsedIntoItsEvents()
    {
      using (var host = new AnalysisHost())
      {
        var session = host.StartSession();
        var provider = session.Scope.EtwStreamingDataProvider;
        var headers = new List<SessionHeader>();
        var modules = new List<ModuleLoad>();
        var methods = new List<MethodLoad>();
        var offsets = new List<MethodOffsets>();
        var ticks = new List<CompoundAllocationTick>();
        var finished = new ManualResetEventSlim();
        // Every provider event is collected into a plain list before Begin. The lists are read
        // only after finished is set, which relies on StreamingFinished being raised after all
        // other events.
        provider.OnSessionHeader.Advise(host.Lifetime, headers.Add);
        provider.OnModuleLoad.Advise(host.Lifetime, modules.Add);
        provider.OnMethodLoad.Advise(host.Lifetime, methods.Add);
        provider.OnMethodOffsets.Advise(host.Lifetime, offsets.Add);
        provider.OnCompoundAllocationTick.Advise(host.Lifetime, ticks.Add);
        provider.StreamingFinished.Advise(host.Lifetime, finished.Set);

        session.Begin();
        var format = session.Load(nameof(Workload.FormatLine));
        // The first tick carries two frames: FormatLine's address and a raw 0x42 that belongs to
        // no loaded method. The second has FormatLine alone and the large flag set, which the
        // assertions expect as allocation kind 1, against 0 for the first.
        session.Stream.AllocationTick(1234, false, "System.String", format, 0x42);
        session.Stream.AllocationTick(200000, true, "System.Byte[]", format);
        session.Stream.StreamingFinished();

        Assert.True(finished.Wait(AnalysisHost.Timeout));
        Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id, headers.Single().ProcessId);
        // Modules are expected in load order, the workload assembly before the core library, with
        // ids numbered from 1.
        Assert.Equal(new[] {typeof(Workload).Assembly.Location, typeof(string).Assembly.Location}, modules.Select(m => m.IlPath));
        Assert.Equal(new ulong[] {1, 2}, modules.Select(m => m.Id));
        var method = methods.Single();
        Assert.Equal(("Dorsanex.Example.Workload", "FormatLine", "(Int32)", (uint) typeof(Workload).GetMethod("FormatLine").MetadataToken),
          (method.NamespaceAndType, method.Name, method.Signature, method.Token));
        // Each IL offset is expected to pair with a native offset four times larger, e.g. IL 3
        // with native 12.
        Assert.Equal(offsets.Single().IlOffsets.Select(o => o * 4), offsets.Single().NativeOffsets);
        Assert.Equal(new[] {(1234L, 0u, "System.String"), (200000L, 1u, "System.Byte[]")},
          ticks.Select(t => (t.AllocationTick.AllocationAmount, t.AllocationTick.AllocationKind, t.AllocationTick.TypeName)));
        // At this stage a call stack keeps raw addresses, so the unresolved 0x42 is still present.
        Assert.Equal(new[] {format, 0x42UL}, ticks[0].CallStack.Stack);
        Assert.Equal(new[] {format}, ticks[1].CallStack.Stack);
      }
    }

    [Fact]
    public void StackIsResolvedToMethodsAndSourceLines()
    {
      using (var host = new AnalysisHost())
      {
        var session = host.StartSession();
        var ticks = new List<AllocationTick>();
        var finished = new ManualResetEventSlim();
        var events = session.Scope.Builder.Build<IEtwEventsProvider>();
        events.OnAllocationTick.Advise(host.Lifetime, ticks.Add);
        events.StreamingFinished.Advise(host.Lifetime, finished.Set);

        session.Begin();
        var concat = session.LoadConcat();
        var format = session.Load(nameof(Workload.FormatLine));
        var run = session.Load(nameof(Workload.Run), 4);
        // The stack is written top first: Concat from the core library, then FormatLine and Run
        // from the workload, then the address 0x42 that no loaded method covers.
        session.Stream.AllocationTick(AnalysisHost.Tick, false, "System.String", concat, format, run, 0x42);
        session.Stream.StreamingFinished();

        Assert.True(finished.Wait(AnalysisHost.Timeout));
        var frames = ticks.Single().StackTrace.StackFrames;
        Assert.Equal(new[] {"Concat", "FormatLine", "Run"}, frames.Take(3).Select(f => f.Method.NameParts.Name));
        // The core library has no PDB here; the workload's lines are those of Workload.cs.
        Assert.Null(frames[0].SequencePoint);
        // These line and column numbers are positions in Workload.cs, so editing that file changes
        // them.
        Assert.Equal((24, 7), (frames[1].SequencePoint.DocumentPosition.StartLine, frames[1].SequencePoint.DocumentPosition.StartColumn));
        Assert.Equal(37, frames[2].SequencePoint.DocumentPosition.StartLine);
        Assert.EndsWith("Workload.cs", frames[1].Document.Path);
        // An address that no loaded method covers resolves to a null frame instead of being
        // dropped, so the frame list keeps its fourth slot.
        Assert.Null(frames[3]);
        // The first user frame skips the core library's Concat and is the same FormatLine frame
        // object, not an equal copy.
        Assert.Same(frames[1], ticks.Single().StackTrace.FirstUserFrame);
      }
    }

    [Fact]
    public void EachInspectionFindsItsOwnIssueOnly()
    {
      using (var host = new AnalysisHost())
      {
        var session = host.StartSession();
        var found = new ConcurrentDictionary<string, List<Suspicion>>();
        // Counts down once for each of the three inspections as its ProcessingState reaches Ready.
        var ready = new CountdownEvent(3);
        foreach (var inspection in new AllocationInspection[]
                 {
                   session.Scope.Builder.Build<ClosureInspection>(), session.Scope.Builder.Build<LohInspection>(),
                   session.Scope.Builder.Build<TopSohInspection>()
                 })
        {
          // Suspicions are grouped by inspection class name, which the assertions use as keys.
          var suspicions = found.GetOrAdd(inspection.GetType().Name, _ => new List<Suspicion>());
          inspection.OnSuspicion.Advise(host.Lifetime, suspicions.Add);
          inspection.ProcessingState.SubscribeFirst(host.Lifetime, s => s == ProcessingState.Ready, _ => ready.Signal());
        }

        session.Begin();
        var run = session.Load(nameof(Workload.Run));
        // The first argument is a tick count, and totals are that count times AnalysisHost.Tick,
        // e.g. 3 closure ticks give 3 * Tick.
        session.Ticks(3, false, DisplayClass, session.Load(nameof(Workload.CreateCounter)), run);
        session.Ticks(4, true, "System.Byte[]", session.Load(nameof(Workload.LoadImage)), run);
        session.Ticks(5, false, "System.String", session.LoadConcat(), session.Load(nameof(Workload.FormatLine)), run);
        session.Stream.StreamingFinished();

        Assert.True(ready.Wait(AnalysisHost.Timeout));
        // Each inspection must report exactly one suspicion, charged to the first user frame's
        // method: the string ticks start in Concat but are reported under FormatLine.
        Assert.Equal((IssueType.Closure, DisplayClass, 3 * AnalysisHost.Tick, "CreateCounter"), Describe(found["ClosureInspection"].Single()));
        Assert.Equal((IssueType.Loh, "System.Byte[]", 4 * AnalysisHost.Tick, "LoadImage"), Describe(found["LohInspection"].Single()));
        Assert.Equal((IssueType.TopSoh, "System.String", 5 * AnalysisHost.Tick, "FormatLine"), Describe(found["TopSohInspection"].Single()));
      }
    }

    /// <summary>
    /// Reduces a suspicion to issue type, allocated type, total amount and method name, so that one
    /// tuple comparison checks all four.
    /// </summary>
    private static (IssueType, string, long, string) Describe(Suspicion suspicion) =>
      (suspicion.IssueType, suspicion.AllocatedTypeName, suspicion.TotalAmount, suspicion.MethodNameParts.Name);

    [Fact]
    public void IssueUnderThresholdIsHeldBackUntilTheThresholdDrops()
    {
      using (var host = new AnalysisHost())
      {
        var issues = host.Configuration.Builder.Build<IActualIssuesService>();
        // ActualIssues is read after RunToReady returns, so the whole session is expected to be
        // processed by then.
        host.RunToReady(() =>
        {
          var session = host.StartSession();
          session.Begin();
          session.Ticks(200, false, "System.String", session.Load(nameof(Workload.FormatLine)));
          session.Stream.StreamingFinished();
        });

        // 20 MB of strings, under the 50 MB default.
        Assert.Empty(issues.ActualIssues);
        // Lowering the TopSoh threshold to 10 MB turns the held-back total into an actual issue
        // without a new session. Raising it to 20 MB hides the issue again, so ActualIssues
        // follows every threshold change.
        host.Thresholds.SetThreshold(IssueType.TopSoh, ThresholdSettings.MBToBytes(10));
        Assert.Equal(200 * AnalysisHost.Tick, issues.ActualIssues.Single().Occurrence.TotalAmount);
        host.Thresholds.SetThreshold(IssueType.TopSoh, ThresholdSettings.MBToBytes(20));
        Assert.Empty(issues.ActualIssues);
      }
    }

    [Fact]
    public void SameIssueInTwoSessionsIsMatchedAndMerged()
    {
      using (var host = new AnalysisHost())
      {
        var matcher = host.Configuration.Builder.Build<ISuspicionMatcherService>();
        var newIssues = new List<MatchedIssue>();
        var existingIssues = new List<MatchedIssue>();
        matcher.OnNewIssue.Advise(host.Lifetime, newIssues.Add);
        matcher.OnExistingIssue.Advise(host.Lifetime, existingIssues.Add);
        var issues = host.Configuration.Builder.Build<IActualIssuesService>();

        for (var run = 1; run <= 2; run++)
        {
          // amount is declared inside the loop, so each lambda captures its own value: 120 ticks
          // in the first session and 240 in the second.
          var amount = run * 120;
          host.RunToReady(() =>
          {
            var session = host.StartSession();
            session.Begin();
            session.Ticks(amount, true, "System.Byte[]", session.Load(nameof(Workload.LoadImage)), session.Load(nameof(Workload.Run)));
            session.Stream.StreamingFinished();
          });
        }

        // The first session's issue must come out as new and the second's as existing, with the
        // same IssueId and a later SessionId.
        var first = newIssues.Single();
        var second = existingIssues.Single();
        Assert.Equal(first.IssueId, second.IssueId);
        Assert.True(first.SessionId < second.SessionId);
        var merged = issues.ActualIssues.Single();
        // The merged issue keeps the first issue's id but takes the second occurrence. Its total
        // is 240 ticks, not the 360 that summing both sessions would give.
        Assert.Equal((first.IssueId, second.Occurrence.Id, 240 * AnalysisHost.Tick), (merged.IssueId, merged.Occurrence.Id, merged.Occurrence.TotalAmount));
      }
    }

    /// <summary>
    /// Switching back to a configuration after another one gives it a scope whose lifetime is alive.
    /// </summary>
    [Fact]
    public void ConfigurationSwitchedBackToGetsALiveScope()
    {
      using (var host = new AnalysisHost())
      {
        // The Release scope is requested first and discarded; only the Debug scope requested after
        // it is checked.
        host.Scope.GetBuildConfigurationScope(new BuildConfigurationInfo {Identity = new BuildConfigurationId("Release"), Name = "Release"});
        var debug = (BuildConfigurationScope) host.Scope.GetBuildConfigurationScope(
          new BuildConfigurationInfo {Identity = new BuildConfigurationId("Debug"), Name = "Debug"});
        Assert.True(debug.Builder.Build<Lifetime>().IsAlive);
      }
    }

    [Fact]
    public void MethodWithSuppressMessageAttributeHasItsIssueFilteredOut()
    {
      // In the PSI model, FormatLine carries a SuppressMessageAttribute with category and check id
      // as constructor arguments, and ReadLines carries none. As a result, only FormatLine's issue
      // is expected to be filtered out.
      var suppressMessage = new ClrTypeName("System.Diagnostics.CodeAnalysis.SuppressMessageAttribute");
      var psi = new PsiServices();
      psi.AddTypeElement(new PsiTypeElement(new ClrTypeName(typeof(Workload).FullName),
        new PsiMethod(nameof(Workload.FormatLine), new IParameter[] {new PsiParameter("index")},
          new AttributeInstance(suppressMessage, new object[] {"ReSharper.DORSANEX", "DORSANEX0002: Excessive memory allocations in SOH"})),
        new PsiMethod(nameof(Workload.ReadLines), new IParameter[] {new PsiParameter("count")})));
      var solution = new Solution("Workload");
      solution.Register(psi);

      using (var host = new AnalysisHost(builder =>
             {
               // The builder callback makes the host resolve ISolution to this solution and
               // AsyncCommitService to a new instance.
               builder.Treat<ISolution>().AsInstance(solution);
               builder.Treat<AsyncCommitService>().AsInstance(new AsyncCommitService());
             }))
      {
        // A 1 MB TopSoh threshold lets both the 30-tick and the 20-tick totals count as issues,
        // which the count of two below relies on.
        host.Thresholds.SetThreshold(IssueType.TopSoh, ThresholdSettings.MBToBytes(1));
        var filter = host.Configuration.Builder.Build<ICodebaseFilterService>();
        var readLinesActive = new ManualResetEventSlim();
        // The test waits for ReadLines' issue to be added rather than for a count, so the final
        // check of ActiveIssues runs only after both issues have passed the filter.
        filter.ActiveIssues.AddRemove.Advise(host.Lifetime, args =>
        {
          if (args.IsAdding && args.Value.Occurrence.MethodNameParts.Name == nameof(Workload.ReadLines)) readLinesActive.Set();
        });

        host.RunToReady(() =>
        {
          var session = host.StartSession();
          session.Begin();
          var run = session.Load(nameof(Workload.Run));
          session.Ticks(30, false, "System.String", session.LoadConcat(), session.Load(nameof(Workload.FormatLine)), run);
          session.Ticks(20, false, "System.Collections.Generic.List`1[System.String]", session.Load(nameof(Workload.ReadLines)), run);
          session.Stream.StreamingFinished();
        });

        // Both are issues; the one in the suppressed method is not active. It was handled first, being the larger.
        Assert.Equal(2, host.Configuration.Builder.Build<IActualIssuesService>().ActualIssues.Count());
        Assert.True(readLinesActive.Wait(AnalysisHost.Timeout));
        Assert.Equal(new[] {nameof(Workload.ReadLines)}, filter.ActiveIssues.Select(i => i.Occurrence.MethodNameParts.Name));
      }
    }

    [Theory]
    [InlineData("event without its element", "inconsistent storage, no GcAllocations element")]
    [InlineData("unknown section", "Specified argument was out of the range of valid values")]
    public void MalformedStreamAbortsStreaming(string fault, string error)
    {
      // The listener is attached to the global Logger and detached in finally, so a failed
      // assertion does not leave it catching errors from other tests.
      var listener = new ErrorListener();
      Logger.AttachListener(listener);
      try
      {
        using (var host = new AnalysisHost())
        {
          var session = host.StartSession();
          var finished = false;
          session.Scope.EtwStreamingDataProvider.StreamingFinished.Advise(host.Lifetime, () => finished = true);
          session.Begin();
          // The "unknown section" case expects the default message text of
          // ArgumentOutOfRangeException.
          if (fault == "unknown section")
            session.Stream.Section(99);
          else
          {
            // The events go on past the last allocation written.
            session.Stream.AllocationTick(AnalysisHost.Tick, false, "System.String", session.Load(nameof(Workload.FormatLine)));
            session.Stream.Event(EventType.GcAllocations);
          }
          // StreamingFinished is still written, yet finished must stay false, because the abort
          // ends streaming before that event is raised.
          session.Stream.StreamingFinished();

          Assert.True(listener.Aborted.Wait(AnalysisHost.Timeout));
          Assert.Contains(error, listener.Exception.Message);
          Assert.False(finished);
        }
      }
      finally
      {
        Logger.DetachListener(listener);
      }
    }

    private sealed class ErrorListener : ILogListener
    {
      /// <summary>
      /// Aborted is set only after Exception is assigned, so the test thread can read Exception
      /// once Wait returns.
      /// </summary>
      public readonly ManualResetEventSlim Aborted = new ManualResetEventSlim();
      public Exception Exception;

      public void Write(ILogger logger, LoggingLevel level, string message, Exception exception)
      {
        // Only ERROR-level messages that begin with the abort prefix are recorded; all other log
        // output is ignored.
        if (level != LoggingLevel.ERROR || !message.StartsWith("streaming handling aborted")) return;
        Exception = exception;
        Aborted.Set();
      }
    }
  }
}
