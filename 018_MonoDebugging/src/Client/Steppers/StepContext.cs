using System.Collections.Generic;
using JetBrains.Annotations;
using Mono.Debugging.Backend.Threads;

namespace Mono.Debugging.Client.Steppers
{
  /// <summary>
  /// Where a step starts: the back end's thread and whatever else it needs to arm a step there.
  /// </summary>
  public abstract class StepContext<TThread>
  {
    protected StepContext([NotNull] TThread thread)
    {
      Thread = thread;
    }

    [NotNull] public TThread Thread { get; }

    public abstract long GetThreadId();
  }

  /// <summary>
  /// Kind of the step the user asked for.
  /// </summary>
  public enum StepKind
  {
    Into,
    Over,
    Out
  }

  /// <summary>
  /// One frame of a call stack, reduced to what tells frames apart while stepping.
  /// </summary>
  public sealed class CallStackElementShortInfo
  {
    public CallStackElementShortInfo(uint methodToken, uint ilOffset, [CanBeNull] string methodName)
    {
      MethodToken = methodToken;
      ILOffset = ilOffset;
      MethodName = methodName;
    }

    public uint MethodToken { get; }
    public uint ILOffset { get; }
    [CanBeNull] public string MethodName { get; }

    public override string ToString() => $"{MethodName ?? "?"} (0x{MethodToken:X8}) at IL_{ILOffset:X4}";
  }

  /// <summary>
  /// The state of stepping on one thread, kept from the request until the step ends.
  /// </summary>
  public class SteppingState
  {
    /// <summary>The step the user asked for; automatic steps made on the way keep it.</summary>
    public StepKind Kind { get; set; }

    /// <summary>
    /// Set by a handler that left an uninteresting frame with a step out: when that step out completes, the user's
    /// step goes on from where it lands instead of stopping there.
    /// </summary>
    public bool AutoStepInto { get; set; }

    /// <summary>How many steps were made for this request, automatic ones included.</summary>
    public int StepCount { get; set; }
  }

  /// <summary>
  /// The thread after a step completed, as the back end sees it: the questions the common stepping logic asks to
  /// decide whether the step ends here.
  /// </summary>
  public abstract class AfterStepState<TThread, TStepContext>
    where TStepContext : StepContext<TThread>
  {
    protected AfterStepState([NotNull] IThread<TThread> thread)
    {
      Thread = thread;
    }

    [NotNull] public IThread<TThread> Thread { get; }

    /// <summary>Whether the runtime still holds events for the thread that must be handled before stepping on.</summary>
    public abstract bool HasQueuedCallbacks(TThread thread);

    public abstract void ContinueAllThreads();

    /// <summary>False when there is no frame to step from (the thread left managed code).</summary>
    public abstract bool IsValid();

    /// <summary>Whether a step into landed in a method that asks to run on (a stepper boundary).</summary>
    public abstract bool ContinueOnStepIn();

    /// <summary>Whether the frame is one the user never stops in (hidden, step-through, non-user code).</summary>
    public abstract bool ShouldStepThrough();

    public abstract long GetThreadId();

    /// <summary>The call stack, top frame first.</summary>
    [NotNull] public abstract IEnumerable<CallStackElementShortInfo> EnumerateCallStackElements();

    public abstract bool IsStepOut();
    public abstract bool IsStepIn();

    /// <summary>A context to step again from here.</summary>
    [NotNull] public abstract TStepContext CreateStepContext();
  }
}
