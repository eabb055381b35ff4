using System;
using JetBrains.Annotations;
using JetBrains.Lifetimes;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// A place or an event where the debuggee stops: what to do on a hit (break, trace, custom action), when (hit count,
  /// condition, thread) and whether it is enabled.
  /// </summary>
  [Serializable]
  public abstract class BreakEvent
  {
    private bool myEnabled = true;

    public bool Enabled
    {
      get => myEnabled;
      set
      {
        if (myEnabled == value) return;
        myEnabled = value;
        EnableStatusChanged?.Invoke(value);
      }
    }

    /// <summary>Raised with the new value whenever Enabled changes.</summary>
    public event Action<bool> EnableStatusChanged;

    /// <summary>Raised when the debuggee reaches the break event while it is disabled.</summary>
    public event Action HitWhenDisabled;

    public HitAction HitAction { get; set; } = HitAction.Break;

    public HitCountMode HitCountMode { get; set; }

    /// <summary>The number the hit count is compared with, as the mode says.</summary>
    public int HitCount { get; set; }

    [CanBeNull] public string CustomActionId { get; set; }

    [CanBeNull] public EvaluationExpression TraceExpression { get; set; }

    [CanBeNull] public EvaluationExpression ConditionExpression { get; set; }

    /// <summary>Stop when the condition's value changes rather than when it is true.</summary>
    public bool BreakIfConditionChanges { get; set; }

    [CanBeNull] public string LastConditionValue { get; set; }

    /// <summary>Only this thread stops here; zero or less means any thread.</summary>
    public long ThreadIdToStop { get; set; }

    /// <summary>True (continue) when the hit action does not ask to break.</summary>
    public bool VerifyBreakActionOnHit() => (HitAction & HitAction.Break) == 0;

    public void RaiseHitWhenDisabled() => HitWhenDisabled?.Invoke();

    public virtual string Presentation() => ToString();
  }

  /// <summary>
  /// Stops when an exception of the given type (or, with includeSubclasses, a subclass) is thrown.
  /// </summary>
  [Serializable]
  public class Catchpoint : BreakEvent
  {
    public Catchpoint([NotNull] string exceptionName, bool includeSubclasses, bool justMyCode, Lifetime lifetime = default)
    {
      Lifetime = lifetime;
      ExceptionName = exceptionName;
      IncludeSubclasses = includeSubclasses;
      JustMyCode = justMyCode;
    }

    [NotNull] public string ExceptionName { get; }

    /// <summary>The catchpoint is set while this lifetime lives.</summary>
    public Lifetime Lifetime { get; }
    public bool IncludeSubclasses { get; }

    /// <summary>Stop only on exceptions thrown in the user's code.</summary>
    public bool JustMyCode { get; }

    public override string ToString() => $"Catchpoint {ExceptionName}";
  }
}
