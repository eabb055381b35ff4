/*
 * Drives the shared stepping core through fakes that record each step request as a word in a log,
 * so each test can check the exact sequence of step, leave and deactivate calls that follows a
 * completed step. State is the debuggee's condition after a step, with public flags for the
 * step-through, step-in and boundary answers. FakeStepper records what the core decides to do
 * next, and Handler plugs in step-complete logic with a priority. The smart step-into test calls
 * the static decision function directly, with no stepper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;
using Mono.Debugging.Backend.Threads;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.Steppers;
using Xunit;

namespace Mono.Debugging.Tests
{
  /// <summary>The common stepping logic the back ends derive from: what a completed step leads to.</summary>
  public class StepperTests
  {
    /// <summary>
    /// A minimal thread whose identity is its string name; the id is fixed at 1 and it has no call
    /// stack.
    /// </summary>
    private sealed class FakeThread : IThread<string>
    {
      public FakeThread(string name) { Thread = name; }
      public string Thread { get; }
      public long Id => 1;
      public string Name => Thread;
      public ICallStack CallStack => null;
    }

    private sealed class Context : StepContext<string>
    {
      public Context(string thread) : base(thread) { }
      public override long GetThreadId() => 1;
    }

    /// <summary>
    /// Each test builds a fresh State for every step completion and sets only the flags that
    /// completion should report; frames default to empty, nothing is queued and the state is always
    /// valid.
    /// </summary>
    private sealed class State : AfterStepState<string, Context>
    {
      public State(string thread) : base(new FakeThread(thread)) { }
      public bool StepThrough, Boundary, In;
      public CallStackElementShortInfo[] Frames = new CallStackElementShortInfo[0];
      public override bool HasQueuedCallbacks(string thread) => false;
      public override void ContinueAllThreads() { }
      public override bool IsValid() => true;
      /// <summary>
      /// Boundary is exposed as the answer to ContinueOnStepIn; the hidden-frames test sets it
      /// together with In.
      /// </summary>
      public override bool ContinueOnStepIn() => Boundary;
      public override bool ShouldStepThrough() => StepThrough;
      public override long GetThreadId() => 1;
      public override IEnumerable<CallStackElementShortInfo> EnumerateCallStackElements() => Frames;
      public override bool IsStepOut() => false;
      public override bool IsStepIn() => In;
      public override Context CreateStepContext() => new Context(Thread.Thread);
    }

    /// <summary>
    /// Active threads are the keys of SteppingStates, so a thread counts as active only while the
    /// core holds a stepping state for it; the ordinal comparer matches thread names exactly.
    /// </summary>
    private sealed class FakeStepper : Stepper<string, State, Context>
    {
      public readonly List<string> Log = new List<string>();
      public FakeStepper() : base(JetBrains.Util.Logger.GetLogger("stepper"), new TestSession(), StringComparer.Ordinal) { }
      protected override string[] GetActiveThreads() => SteppingStates.Keys.ToArray();
      protected override void OnDeactivateThread(string thread) => Log.Add("off " + thread);
      protected override void DoStepInto(Context context) => Log.Add("into");
      protected override void DoStepOver(Context context) => Log.Add("over");
      protected override void DoStepOut(Context context) => Log.Add("out");
      protected override void TryLeaveIgnoredFrame(Context context) => Log.Add("leave");
    }

    /// <summary>
    /// Wraps a delegate as a step handler; in the handler test, a true result keeps lower-priority
    /// handlers from running for that completion.
    /// </summary>
    private sealed class Handler : IStepHandler<string, State, Context>
    {
      private readonly Func<State, bool> myHandle;
      public Handler(int priority, Func<State, bool> handle) { Priority = priority; myHandle = handle; }
      public int Priority { get; }
      public bool TryStepComplete(State state) => myHandle(state);
    }

    [Fact]
    public void PlainStepEndsAndIsReported()
    {
      var stepper = new FakeStepper();
      stepper.StepOver(new Context("t"));
      // With no flags and no handlers, the completion ends the step: it returns false, deactivates
      // the thread ("off t") and issues no further step.
      Assert.False(stepper.HandleStepComplete("t", new State("t")));
      Assert.Equal(new[] {"over", "off t"}, stepper.Log);
      Assert.False(stepper.IsStepping("t"));
    }

    [Fact]
    public void HiddenFramesAreSteppedThroughAndBoundariesRunOn()
    {
      var stepper = new FakeStepper();
      stepper.StepInto(new Context("t"));
      // A step-through answer makes the core call TryLeaveIgnoredFrame ("leave") and return true
      // without deactivating the thread.
      Assert.True(stepper.HandleStepComplete("t", new State("t") {StepThrough = true}));
      // A step in that lands on a boundary also returns true, yet it issues no new step: the log
      // shows only that the thread was deactivated.
      Assert.True(stepper.HandleStepComplete("t", new State("t") {In = true, Boundary = true}));
      Assert.Equal(new[] {"into", "leave", "off t"}, stepper.Log);
    }

    [Fact]
    public void HandlerLeavingAFrameMakesTheStepGoOn()
    {
      var stepper = new FakeStepper();
      var calls = new List<int>();
      // The handlers are listed in ascending priority but run highest first: the final completion
      // records 50 before 10.
      stepper.StepHandlers = new[]
      {
        new Handler(10, s => { calls.Add(10); return false; }),
        new Handler(50, s =>
        {
          calls.Add(50);
          // Only the first call takes the frame-leaving path; later calls decline so that the step
          // can end.
          if (calls.Count > 1) return false;
          // With AutoStepInto set on the thread's stepping state, the next completion reissues the
          // step into ("into") without asking any handler, which is why calls holds a single 50
          // after the first two completions.
          stepper.GetSteppingState("t").AutoStepInto = true;
          stepper.StepOut(s.CreateStepContext());
          return true;
        })
      };
      stepper.StepInto(new Context("t"));
      Assert.True(stepper.HandleStepComplete("t", new State("t")));   // a handler steps out of the frame
      Assert.True(stepper.HandleStepComplete("t", new State("t")));   // back in the caller: the step into goes on
      // Third completion: handler 50 declines because the count is now 2, handler 10 declines too,
      // so the step ends and the thread goes off.
      Assert.False(stepper.HandleStepComplete("t", new State("t")));  // a real stop
      Assert.Equal(new[] {"into", "out", "into", "off t"}, stepper.Log);
      Assert.Equal(new[] {50, 50, 10}, calls);
    }

    [Fact]
    public void SmartStepIntoSkipsOtherCallsOfTheLine()
    {
      // Each element's last argument equals the caller offset used in the frames below when that
      // call is entered: 2 for Other, 4 for Target.
      var target = new SmartStepIntoElement("Target", 0x06000002, 4);
      var info = new SmartStepIntoInfo(0, 1, new List<SmartStepIntoElement> {new SmartStepIntoElement("Other", 0x06000003, 2), target}, 0x06000001, 20);
      CallStackElementShortInfo Frame(uint token, uint offset) => new CallStackElementShortInfo(token, offset, null);

      Assert.Same(target, info.Target);
      // The frames are listed innermost first. Inside Other, entered from offset 2, the decision
      // is to step out. At offset 3 of the stepping method, before Target's 4, it steps in. Inside
      // Target it stops. At offset 21, past the 20 given to the info, it also stops.
      Assert.Equal(SmartStepDecision.StepOut, SmartStepIntoHandler<string, State, Context>.Decide(info, new[] {Frame(0x06000003, 0), Frame(0x06000001, 2)}));
      Assert.Equal(SmartStepDecision.StepInto, SmartStepIntoHandler<string, State, Context>.Decide(info, new[] {Frame(0x06000001, 3)}));
      Assert.Equal(SmartStepDecision.Stop, SmartStepIntoHandler<string, State, Context>.Decide(info, new[] {Frame(0x06000002, 0), Frame(0x06000001, 4)}));
      Assert.Equal(SmartStepDecision.Stop, SmartStepIntoHandler<string, State, Context>.Decide(info, new[] {Frame(0x06000001, 21)}));
    }
  }
}
