using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Client.Steppers
{
  /// <summary>
  /// The common stepping logic of a session: starts steps (asking the additional steppers first and telling the
  /// listeners), keeps the per-thread stepping state, and on each completed step decides whether to step on or let
  /// the session report the stop. The back end arms the runtime's steps.
  /// </summary>
  public abstract class Stepper<TThread, TAfterStepState, TStepContext>
    where TAfterStepState : AfterStepState<TThread, TStepContext>
    where TStepContext : StepContext<TThread>
  {
    private readonly object myLock = new object();

    protected Stepper([NotNull] ILogger logger, [NotNull] IDebuggerSession session, [NotNull] IEqualityComparer<TThread> threadComparer)
    {
      Logger = logger;
      DebuggerSession = session;
      SteppingStates = new Dictionary<TThread, SteppingState>(threadComparer);
    }

    protected ILogger Logger { get; }
    protected IDebuggerSession DebuggerSession { get; }

    /// <summary>The threads being stepped and their state.</summary>
    protected Dictionary<TThread, SteppingState> SteppingStates { get; }

    [Injected] public IEnumerable<IStepHandler<TThread, TAfterStepState, TStepContext>> StepHandlers { get; set; }
    [Injected] public IEnumerable<IStepListener<TThread, TStepContext>> StepListeners { get; set; }
    [Injected] public IEnumerable<IAdditionalStepper<TThread, TStepContext>> AdditionalSteppers { get; set; }

    /// <summary>The thread the user steps on; set when the debuggee stops.</summary>
    [CanBeNull] public TThread ActiveThread { get; private set; }

    public void SetActiveThread([CanBeNull] TThread thread) => ActiveThread = thread;

    [NotNull]
    public SteppingState GetSteppingState([NotNull] TThread thread)
    {
      lock (myLock)
      {
        if (!SteppingStates.TryGetValue(thread, out var state))
          SteppingStates[thread] = state = new SteppingState();
        return state;
      }
    }

    [CanBeNull]
    public SteppingState TryGetSteppingState([NotNull] TThread thread)
    {
      lock (myLock)
        return SteppingStates.TryGetValue(thread, out var state) ? state : null;
    }

    public bool IsStepping([NotNull] TThread thread) => TryGetSteppingState(thread) != null;

    public void StepInto([NotNull] TStepContext stepContext)
    {
      Begin(stepContext, StepKind.Into);
      ForEachListener(x => x.BeforeStepInto(stepContext));
      if (!OrderedSteppers().Any(x => x.TryStepInto(stepContext)))
        DoStepInto(stepContext);
    }

    public void StepOver([NotNull] TStepContext stepContext)
    {
      Begin(stepContext, StepKind.Over);
      ForEachListener(x => x.BeforeStepOver(stepContext));
      if (!OrderedSteppers().Any(x => x.TryStepOver(stepContext)))
        DoStepOver(stepContext);
    }

    public void StepOut([NotNull] TStepContext stepContext)
    {
      Begin(stepContext, StepKind.Out);
      ForEachListener(x => x.BeforeStepOut(stepContext));
      if (!OrderedSteppers().Any(x => x.TryStepOut(stepContext)))
        DoStepOut(stepContext);
    }

    /// <summary>Tells the listeners that a smart step into starts; the step itself is a step into.</summary>
    public void NotifySmartStepInto([NotNull] SmartStepIntoInfo info) => ForEachListener(x => x.BeforeSmartStepInto(info));

    /// <summary>A break (breakpoint, pause, exception) ends all stepping.</summary>
    public void OnDebuggerBreak()
    {
      DeactivateAll();
      ForEachListener(x => x.OnDebuggerBreak());
    }

    /// <summary>
    /// Decides what a completed step on the thread means. True: the step goes on (or the thread runs on), nothing is
    /// reported. False: the step ended here and the session reports it.
    /// </summary>
    public bool HandleStepComplete([NotNull] TThread thread, [NotNull] TAfterStepState state)
    {
      var steppingState = TryGetSteppingState(thread);
      if (steppingState == null)
      {
        Logger.Trace($"Step completed on a thread that isn't stepping: {state}");
        return false;
      }
      steppingState.StepCount++;

      if (!state.IsValid())
      {
        Logger.Trace($"No frame to step from, stopping: {state}");
        DeactivateThread(thread);
        return false;
      }

      if (state.IsStepIn() && state.ContinueOnStepIn())
      {
        Logger.Trace($"Stepped into a stepper boundary, running on: {state}");
        DeactivateThread(thread);
        state.ContinueAllThreads();
        return true;
      }

      if (state.ShouldStepThrough())
      {
        Logger.Trace($"Stepping through: {state}");
        TryLeaveIgnoredFrame(state.CreateStepContext());
        return true;
      }

      if (steppingState.AutoStepInto)
      {
        // A handler left an uninteresting frame; the user's step goes on from the caller.
        steppingState.AutoStepInto = false;
        var context = state.CreateStepContext();
        Logger.Trace($"Automatic step out completed, continuing {steppingState.Kind}: {state}");
        if (steppingState.Kind == StepKind.Into) DoStepInto(context);
        else DoStepOver(context);
        return true;
      }

      foreach (var handler in OrderedHandlers())
      {
        if (handler.TryStepComplete(state))
        {
          Logger.Trace($"Step taken on by {handler.GetType().Name}: {state}");
          return true;
        }
      }

      DeactivateThread(thread);
      return false;
    }

    /// <summary>Ends stepping on every thread.</summary>
    public void DeactivateAll()
    {
      foreach (var thread in GetActiveThreads())
        DeactivateThread(thread);
      lock (myLock)
        SteppingStates.Clear();
    }

    public void DeactivateThread([NotNull] TThread thread)
    {
      try
      {
        OnDeactivateThread(thread);
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Failed to deactivate stepping on a thread");
      }
      lock (myLock)
        SteppingStates.Remove(thread);
    }

    private void Begin(TStepContext stepContext, StepKind kind)
    {
      var state = GetSteppingState(stepContext.Thread);
      // An automatic step keeps the kind the user asked for.
      if (!state.AutoStepInto && state.StepCount == 0)
        state.Kind = kind;
    }

    private IEnumerable<IStepHandler<TThread, TAfterStepState, TStepContext>> OrderedHandlers() =>
      (StepHandlers ?? Enumerable.Empty<IStepHandler<TThread, TAfterStepState, TStepContext>>()).OrderByDescending(x => x.Priority);

    private IEnumerable<IAdditionalStepper<TThread, TStepContext>> OrderedSteppers() =>
      (AdditionalSteppers ?? Enumerable.Empty<IAdditionalStepper<TThread, TStepContext>>()).OrderByDescending(x => x.Priority);

    private void ForEachListener(Action<IStepListener<TThread, TStepContext>> action)
    {
      foreach (var listener in StepListeners ?? Enumerable.Empty<IStepListener<TThread, TStepContext>>())
      {
        try
        {
          action(listener);
        }
        catch (Exception e)
        {
          Logger.Warn(e, $"Step listener {listener.GetType().Name} failed");
        }
      }
    }

    /// <summary>The threads that have a step armed in the runtime.</summary>
    [NotNull] protected abstract TThread[] GetActiveThreads();

    /// <summary>Disarms the runtime's step on the thread.</summary>
    protected abstract void OnDeactivateThread([NotNull] TThread thread);

    protected abstract void DoStepInto([NotNull] TStepContext stepContext);
    protected abstract void DoStepOver([NotNull] TStepContext stepContext);
    protected abstract void DoStepOut([NotNull] TStepContext stepContext);

    /// <summary>Steps on out of a frame the user never stops in.</summary>
    protected abstract void TryLeaveIgnoredFrame([NotNull] TStepContext stepContext);
  }
}
