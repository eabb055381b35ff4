using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Client.Steppers
{
  /// <summary>
  /// Smart step into: steps into the one call of the line the user picked. Each call the step lands in that isn't the
  /// target is stepped out of; back in the starting method the step into is repeated until the target is entered or
  /// the line is left.
  /// </summary>
  public abstract class SmartStepIntoHandler<TThread, TAfterStepState, TStepContext> : IStepHandler<TThread, TAfterStepState, TStepContext>
    where TAfterStepState : AfterStepState<TThread, TStepContext>
    where TStepContext : StepContext<TThread>
  {
    private readonly Dictionary<long, SmartStepIntoInfo> myRequests = new Dictionary<long, SmartStepIntoInfo>();

    protected SmartStepIntoHandler([NotNull] IDebuggerSession session, [NotNull] ILogger logger)
    {
      Session = session;
      Logger = logger;
    }

    protected IDebuggerSession Session { get; }
    protected ILogger Logger { get; }

    /// <summary>Before the other handlers: while a smart step runs, it alone decides.</summary>
    public int Priority => 1000;

    [Injected] public Stepper<TThread, TAfterStepState, TStepContext> Stepper { get; set; }

    /// <summary>Starts a smart step into from the context towards the element the info selects.</summary>
    public void SmartStepInto([NotNull] TStepContext stepContext, [NotNull] SmartStepIntoInfo info)
    {
      if (info.Target == null)
      {
        Logger.Warn("Smart step into without a target, stepping into");
      }
      else
      {
        lock (myRequests)
          myRequests[stepContext.GetThreadId()] = info;
      }
      Stepper.NotifySmartStepInto(info);
      Stepper.StepInto(stepContext);
    }

    public bool IsActive(long threadId)
    {
      lock (myRequests)
        return myRequests.ContainsKey(threadId);
    }

    public void Cancel(long threadId)
    {
      lock (myRequests)
        myRequests.Remove(threadId);
    }

    public bool TryStepComplete(TAfterStepState state)
    {
      var threadId = state.GetThreadId();
      SmartStepIntoInfo info;
      lock (myRequests)
        if (!myRequests.TryGetValue(threadId, out info))
          return false;

      var decision = Decide(info, state.EnumerateCallStackElements().Take(2).ToList());
      switch (decision)
      {
        case SmartStepDecision.StepInto:
          Stepper.StepInto(state.CreateStepContext());
          return true;
        case SmartStepDecision.StepOut:
          Stepper.StepOut(state.CreateStepContext());
          return true;
        default:
          Cancel(threadId);
          return false;
      }
    }

    /// <summary>
    /// What to do where a step landed (top frame first): the target method entered from the starting method, or the
    /// starting method left or past the line, ends the smart step; another call is stepped out of; inside the
    /// starting method's line the step into is repeated.
    /// </summary>
    public static SmartStepDecision Decide([NotNull] SmartStepIntoInfo info, [NotNull] IReadOnlyList<CallStackElementShortInfo> topFrames)
    {
      if (topFrames.Count == 0) return SmartStepDecision.Stop;
      var top = topFrames[0];
      var target = info.Target;
      if (top.MethodToken == info.MethodToken)
        return target != null && top.ILOffset < info.EndOffset ? SmartStepDecision.StepInto : SmartStepDecision.Stop;
      var caller = topFrames.Count > 1 ? topFrames[1] : null;
      if (caller == null || caller.MethodToken != info.MethodToken)
        return SmartStepDecision.Stop;
      return target != null && top.MethodToken == target.MethodToken ? SmartStepDecision.Stop : SmartStepDecision.StepOut;
    }
  }

  public enum SmartStepDecision
  {
    Stop,
    StepInto,
    StepOut
  }
}
