/*
 * Three groups of tests. The first checks how primitive values are turned into the text the
 * debugger shows. The second checks how a breakpoint or catchpoint decides, on each hit, whether
 * execution goes on. The third checks how frames and types are sorted into user code, external
 * code or unsure, using the solution's output assemblies. The break-event tests share one
 * TestSession, whose DebugOutput collects the messages that breakpoints write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.OutputAssemblies;
using Debugger.Common.PathResolution;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.Breakpoints;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.Presentation;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Utils;
using Xunit;

namespace Mono.Debugging.Tests
{
  /// <summary>Primitive values as the debugger shows them: hex mode and escapes.</summary>
  public class ValuePresenterTests
  {
    /// <summary>
    /// Builds a presenter with object for its value types and a null constructor argument. Integer
    /// display format is the only evaluation option set.
    /// </summary>
    private static ValuePresentation Present(object value, IntegerDisplayFormat format = IntegerDisplayFormat.Decimal) =>
      new ValuePresenter<TestContext, object, object>(null)
        .GetValuePresentation(new TestContext(new TestSession(), new EvaluationOptions {IntegerDisplayFormat = format}), value);

    [Fact]
    public void IntegersGetTheirHexFormInHexMode()
    {
      Assert.Equal("255", Present(255).Value);
      Assert.Null(Present(255).AdditionalInfo);
      // In hex mode the hex form is placed in AdditionalInfo at the value's own width: int -1
      // gives eight F digits, while sbyte -1 gives 0xFF. A double gets no hex form, and an IntPtr
      // shows lowercase hex as its Value even in decimal mode.
      Assert.Equal("0xFF", Present(255, IntegerDisplayFormat.Hexadecimal).AdditionalInfo);
      Assert.Equal("0xFFFFFFFF", Present(-1, IntegerDisplayFormat.Hexadecimal).AdditionalInfo);
      Assert.Equal("0xFF", Present((sbyte) -1, IntegerDisplayFormat.Hexadecimal).AdditionalInfo);
      Assert.Null(Present(1.5, IntegerDisplayFormat.Hexadecimal).AdditionalInfo);
      Assert.Equal("0xff", Present(new IntPtr(255)).Value);
    }

    [Fact]
    public void CharsAndStringsAreEscaped()
    {
      Assert.Equal(@"'\n'", Present('\n').Value);
      // DisplayValue puts the character's code in front of the quoted form: '\n' is 10.
      Assert.Equal(@"10 '\n'", Present('\n').DisplayValue);
      Assert.Equal(@"'\''", Present('\'').Value);
      Assert.Equal(@"'""'", Present('"').Value);
      Assert.Equal(@"a\tb\""\\\0\u0378", ValuePresenter<TestContext, object, object>.EscapeString("a\tb\"\\\0\u0378"));
      Assert.Equal(StringPresentationKind.String, Present("text").Kind);
    }

    [Fact]
    public void OtherPrimitivesKeepTheirInvariantForm()
    {
      // Null gives back the shared ValuePresentation.Null instance itself, not an equal copy.
      Assert.Same(ValuePresentation.Null, Present(null));
      Assert.Equal("true", Present(true).Value);
      // A double keeps its full 17-digit form, so 0.1 is shown as 0.10000000000000001 and not in
      // its short form.
      Assert.Equal("0.10000000000000001", Present(0.1).Value);
      Assert.Equal("1.5", Present(1.5m).Value);
    }
  }

  /// <summary>Break-event rules: thread filter, hit count, condition, trace actions, just-my-code.</summary>
  public class BreakEventRulesTests
  {
    /// <summary>
    /// Both fields are shared by every Hits call in a test, so the session's DebugOutput collects
    /// all the messages of that test.
    /// </summary>
    private readonly TestSession mySession = new TestSession();
    private readonly ILogger myLogger = Logger.GetLogger("rules");

    /// <summary>
    /// The manager has an empty resolver list, so the user path is built straight from "/src/a.cs".
    /// </summary>
    private Breakpoint NewBreakpoint() =>
      new Breakpoint(Lifetime.Eternal, new PathResolutionManager(new ISymbolToUserPathResolver[0]).CreateUserPathFrom("/src/a.cs"), 3, 0, true, false);

    /// <summary>
    /// Calls ShouldContinueOnBreakEvent count times on the same info, so hit counts and remembered
    /// values carry over between calls. True means execution goes on. The default evaluator answers
    /// "true" to every expression, and the default thread is 1.
    /// </summary>
    private bool[] Hits(BreakEventInfo<object> info, int count, Func<EvaluationExpression, string> evaluate = null, long thread = 1) =>
      Enumerable.Range(0, count).Select(_ => info.ShouldContinueOnBreakEvent(thread, mySession, evaluate ?? (e => "true"), myLogger)).ToArray();

    [Fact]
    public void HitCountDecidesWhichHitsStop()
    {
      var atLeast = NewBreakpoint();
      atLeast.HitCountMode = HitCountMode.GreaterThanOrEqualTo;
      atLeast.HitCount = 3;
      var info = new BreakEventInfo<object>(mySession, atLeast);
      // With "at least 3", hits 1 and 2 continue and hits 3 and 4 stop. CurrentHitCount counts all
      // four hits, including those that did not stop.
      Assert.Equal(new[] {true, true, false, false}, Hits(info, 4));
      Assert.Equal(4, info.CurrentHitCount);

      var multiple = NewBreakpoint();
      multiple.HitCountMode = HitCountMode.MultipleOf;
      multiple.HitCount = 2;
      // With "multiple of 2", hits 2 and 4 stop.
      Assert.Equal(new[] {true, false, true, false}, Hits(new BreakEventInfo<object>(mySession, multiple), 4));
    }

    [Fact]
    public void OtherThreadsPassWithoutCounting()
    {
      var breakpoint = NewBreakpoint();
      breakpoint.ThreadIdToStop = 5;
      var info = new BreakEventInfo<object>(mySession, breakpoint);
      // The breakpoint is limited to thread 5. A hit on thread 4 continues and adds nothing to the
      // count, while a hit on thread 5 stops.
      Assert.Equal(new[] {true}, Hits(info, 1, thread: 4));
      Assert.Equal(0, info.CurrentHitCount);
      Assert.Equal(new[] {false}, Hits(info, 1, thread: 5));
    }

    [Fact]
    public void ConditionIsEvaluatedAndItsErrorDisablesTheBreakpoint()
    {
      var breakpoint = NewBreakpoint();
      breakpoint.ConditionExpression = new EvaluationExpression("x > 1", new string[0]);
      var info = new BreakEventInfo<object>(mySession, breakpoint);
      // "false" continues and "True" stops, so the text result is compared without regard to case.
      Assert.Equal(new[] {true}, Hits(info, 1, e => "false"));
      Assert.Equal(new[] {false}, Hits(info, 1, e => "True"));

      // When the condition throws, that hit continues. The breakpoint is disabled, its status
      // becomes Invalid, and the error message is written to the session output.
      Assert.Equal(new[] {true}, Hits(info, 1, e => throw new EvaluatorException("x is unknown")));
      Assert.False(breakpoint.Enabled);
      Assert.Equal(BreakEventStatus.Invalid, info.Status);
      Assert.Contains("x is unknown", mySession.DebugOutput);
    }

    [Fact]
    public void ChangeModeStopsWhenTheValueChanges()
    {
      var breakpoint = NewBreakpoint();
      breakpoint.ConditionExpression = new EvaluationExpression("x", new string[0]);
      breakpoint.BreakIfConditionChanges = true;
      var values = new Queue<string>(new[] {"1", "1", "2"});
      // Stops are false, continues are true. The first value "1" stops, the repeated "1"
      // continues, and the change to "2" stops again.
      Assert.Equal(new[] {false, true, false}, Hits(new BreakEventInfo<object>(mySession, breakpoint), 3, e => values.Dequeue()));
    }

    [Fact]
    public void TracepointLogsAndRunsOn()
    {
      var breakpoint = NewBreakpoint();
      breakpoint.HitAction = HitAction.PrintExpression | HitAction.PrintTrace;
      breakpoint.TraceExpression = new EvaluationExpression("\"at \" + x", new string[0]);
      var info = new BreakEventInfo<object>(mySession, breakpoint);
      // With print actions set, the hit continues instead of stopping. The evaluated trace text is
      // kept in LastTraceValue, and a "Breakpoint reached" line goes to the output.
      Assert.Equal(new[] {true}, Hits(info, 1, e => "at 7"));
      Assert.Equal("at 7", info.LastTraceValue);
      Assert.Contains(mySession.DebugOutput, x => x.StartsWith("Breakpoint reached"));
    }

    [Fact]
    public void JustMyCodeCatchpointPassesExternalCode()
    {
      var catchpoint = new Catchpoint("System.InvalidOperationException", true, justMyCode: true);
      // A just-my-code catchpoint lets exceptions outside user code pass and stops inside it.
      // Without that flag it stops in either case.
      Assert.True(catchpoint.ShouldContinueOnCatchpoint(inMyCode: false, myLogger));
      Assert.False(catchpoint.ShouldContinueOnCatchpoint(inMyCode: true, myLogger));
      Assert.False(new Catchpoint("System.Exception", true, justMyCode: false).ShouldContinueOnCatchpoint(false, myLogger));
    }
  }

  /// <summary>User and external code told apart by the solution's output assemblies.</summary>
  public class ExternalCodeTests
  {
    /// <summary>
    /// A frame described only by its assembly name text.
    /// </summary>
    public sealed class Frame
    {
      public Frame(string assembly) { Assembly = assembly; }
      public string Assembly { get; }
    }

    /// <summary>A frame or type here is the name of its assembly ("nameless": none); "hidden" ones aren't my code.</summary>
    private sealed class NameProvider : ExternalCodeInfoProvider<Frame, string>
    {
      /// <summary>
      /// A frame is judged through its assembly string, so frames and types share one rule.
      /// "nameless" yields no AssemblyNameInfo, and "hidden" fails the my-code check.
      /// </summary>
      public NameProvider(IOutputAssembliesProvider outputs) : base(outputs, Logger.GetLogger("jmc")) { }
      protected override bool IsJustMyCode(Frame frame) => IsJustMyCode(frame.Assembly);
      protected override AssemblyNameInfo GetAssemblyInfo(Frame frame) => GetAssemblyInfo(frame.Assembly);
      protected override bool IsJustMyCode(string type) => type != "hidden";
      protected override AssemblyNameInfo GetAssemblyInfo(string type) => type == "nameless" ? null : AssemblyNameInfo.Parse(type);
    }

    /// <summary>
    /// All three members return the same fixed info at once, with no waiting and no timeout.
    /// </summary>
    private sealed class Outputs : IOutputAssembliesProvider
    {
      private readonly IOutputAssembliesInfo myInfo;
      public Outputs(IOutputAssembliesInfo info) { myInfo = info; }
      public Task<IOutputAssembliesInfo> GetOutputAssemblies() => Task.FromResult(myInfo);
      public Task<IOutputAssembliesInfo> GetOutputAssemblies(TimeSpan timeout) => Task.FromResult(myInfo);
      public IOutputAssembliesInfo CachedOutputAssembliesInfo => myInfo;
    }

    [Fact]
    public void ProjectOutputsAreUserCodeAndTheRestExternal()
    {
      // The only output assembly is MyApp. A name with a version suffix and the lowercase "myapp"
      // both count as user code, so the match ignores version and case. A null frame is Unsure,
      // but a null type is External.
      var provider = new NameProvider(new Outputs(new OutputAssembliesInfo(new[] {new DebuggerOutputAssemblyInfo("MyApp", "/sln/bin/MyApp.dll", "/sln/MyApp")})));
      Assert.Equal(ExternalCodeInfo.UserCode, provider.GetFrameInfo(new Frame("MyApp, Version=1.0.0.0")));
      Assert.Equal(ExternalCodeInfo.UserCode, provider.GetTypeInfo("myapp"));
      Assert.Equal(ExternalCodeInfo.ExternalCode, provider.GetFrameInfo(new Frame("Newtonsoft.Json")));
      Assert.Equal(ExternalCodeInfo.ExternalCode, provider.GetFrameInfo(new Frame("hidden")));
      Assert.Equal(ExternalCodeInfo.Unsure, provider.GetFrameInfo(new Frame("nameless")));
      Assert.Equal(ExternalCodeInfo.Unsure, provider.GetFrameInfo((Frame) null));
      Assert.Equal(ExternalCodeInfo.ExternalCode, provider.GetTypeInfo((string) null));
    }

    [Fact]
    public void WithoutKnownOutputsNothingIsSure()
    {
      // With no known output assemblies, even MyApp cannot be classed, so the answer is Unsure.
      var provider = new NameProvider(new Outputs(OutputAssembliesInfo.EmptyInstance));
      Assert.Equal(ExternalCodeInfo.Unsure, provider.GetFrameInfo(new Frame("MyApp")));
    }
  }
}
