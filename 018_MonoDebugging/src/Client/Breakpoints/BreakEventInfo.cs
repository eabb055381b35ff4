using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Mono.Debugging.Client.Breakpoints
{
  /// <summary>
  /// What the session knows of one break event: its bindings in loaded modules, its status and its hit count.
  /// </summary>
  public class BreakEventInfo<TModule>
  {
    private readonly IDebuggerSessionInternal mySession;
    private readonly List<IBindingBreakEvent<TModule>> myBindingBreakEvents = new List<IBindingBreakEvent<TModule>>();

    public BreakEventInfo([NotNull] IDebuggerSessionInternal session, [NotNull] BreakEvent breakEvent)
    {
      mySession = session;
      BreakEvent = breakEvent;
    }

    [NotNull] public BreakEvent BreakEvent { get; }
    public BreakEventStatus Status { get; private set; } = BreakEventStatus.NotBound;
    [CanBeNull] public string StatusMessage { get; private set; }

    /// <summary>Hits counted so far (those that passed the thread filter).</summary>
    public int CurrentHitCount { get; private set; }

    [CanBeNull] public string LastTraceValue { get; private set; }

    public event Action<BreakEvent, BreakEventStatus, string> StatusChanged;

    public IReadOnlyList<IBindingBreakEvent<TModule>> BindingBreakEvents
    {
      get
      {
        lock (myBindingBreakEvents)
          return myBindingBreakEvents.ToArray();
      }
    }

    public void SetStatus(BreakEventStatus status, [CanBeNull] string message)
    {
      Status = status;
      StatusMessage = message;
      StatusChanged?.Invoke(BreakEvent, status, message);
    }

    /// <summary>False when the binding is already known.</summary>
    public bool AddBindingBreakEvent([NotNull] IBindingBreakEvent<TModule> bindingBreakEvent)
    {
      lock (myBindingBreakEvents)
      {
        if (myBindingBreakEvents.Contains(bindingBreakEvent)) return false;
        bindingBreakEvent.Enabled = BreakEvent.Enabled;
        myBindingBreakEvents.Add(bindingBreakEvent);
        return true;
      }
    }

    public void RemovaAllBindingBreakEventsAt([NotNull] Func<IBindingBreakEvent<TModule>, bool> predicate)
    {
      lock (myBindingBreakEvents)
      {
        foreach (var binding in myBindingBreakEvents.Where(predicate).ToArray())
        {
          (binding as IDisposable)?.Dispose();
          myBindingBreakEvents.Remove(binding);
        }
      }
    }

    public void RemovaAllBindingBreakEvents() => RemovaAllBindingBreakEventsAt(_ => true);

    public void SetForAllBindingBreakEvents(bool enabled)
    {
      foreach (var binding in BindingBreakEvents)
        binding.Enabled = enabled;
    }

    public void IncrementHitCount() => CurrentHitCount++;

    /// <summary>Whether the count of hits so far satisfies the break event's hit count rule.</summary>
    public bool HitCountReached
    {
      get
      {
        var target = BreakEvent.HitCount;
        switch (BreakEvent.HitCountMode)
        {
          case HitCountMode.LessThan: return CurrentHitCount < target;
          case HitCountMode.LessThanOrEqualTo: return CurrentHitCount <= target;
          case HitCountMode.EqualTo: return CurrentHitCount == target;
          case HitCountMode.GreaterThan: return CurrentHitCount > target;
          case HitCountMode.GreaterThanOrEqualTo: return CurrentHitCount >= target;
          case HitCountMode.MultipleOf: return target > 0 && CurrentHitCount % target == 0;
          default: return true;
        }
      }
    }

    public void UpdateLastTraceValue([CanBeNull] string value)
    {
      LastTraceValue = value;
      mySession.BreakpointTraceHandler?.Invoke(BreakEvent, value);
    }

    /// <summary>Asks the session's handler to run the custom action; true means continue without stopping.</summary>
    public bool RunCustomBreakpointAction([CanBeNull] string actionId)
    {
      var handler = mySession.CustomBreakEventHitHandler;
      return handler != null && handler(actionId, BreakEvent);
    }
  }

  /// <summary>
  /// A break event set in one loaded module (for a breakpoint, at one IL offset of one method).
  /// </summary>
  public interface IBindingBreakEvent<in TModule>
  {
    bool Enabled { get; set; }

    /// <summary>The debugger engine's own object, by which a hit is traced back to the break event; may be null.</summary>
    [CanBeNull] IDebuggerBreakEvent DebuggerBreakEvent { get; }

    /// <summary>True when the binding is in code without symbols of the user's (decompiled or external).</summary>
    bool IsInternalBreakevent { get; }

    bool ModuleEquals(TModule module);
  }

  /// <summary>The debugger engine's object behind a binding; equal objects stand for the same engine break event.</summary>
  public interface IDebuggerBreakEvent
  {
  }

  /// <summary>Kept while breakpoints are bound in one module; breakpoints that did not bind may be kept for later.</summary>
  public interface IModuleResolveContextCookie : IDisposable
  {
    void AddUnresolvedBreakpoint([NotNull] Breakpoint breakpoint, [NotNull] Debugger.Common.ManagedSymbols.IManagedSymbolDocument document);
  }
}
