/*
 * Defines the settings an expression evaluation runs under and those of a whole debugger session.
 * The concrete classes supply defaults: target invokes, method evaluation and ToString calls are
 * allowed, cross-thread invokes are not, both timeouts are 5000 ms, integers are shown in decimal
 * and static members are grouped. Session options hold one evaluation options object, which a
 * caller can Clone before changing settings for a single evaluation.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;

namespace Mono.Debugging.Client.DebuggerOptions
{
  public enum IntegerDisplayFormat
  {
    Decimal,
    Hexadecimal,
  }

  /// <summary>
  /// What an evaluation may do (call methods, wait for other threads), how long it may take and how values are shown.
  /// </summary>
  public interface IEvaluationOptions
  {
    bool AllowTargetInvoke { get; set; }
    bool AllowMethodEvaluation { get; set; }
    bool AllowInvokeWithCrossThreadDependency { get; set; }
    bool AllowToStringCalls { get; set; }

    /// <summary>Milliseconds an evaluation may run.</summary>
    int EvaluationTimeout { get; set; }

    int MemberEvaluationTimeout { get; set; }
    IntegerDisplayFormat IntegerDisplayFormat { get; set; }
    bool GroupStaticMembers { get; set; }

    /// <summary>Namespaces an expression may use without qualification.</summary>
    [NotNull, ItemNotNull] string[] NamespaceImports { get; set; }

    /// <summary>Format specifiers (",h", ",nq") the expression asked for.</summary>
    [NotNull, ItemNotNull] string[] FormatSpecifiers { get; set; }

    [NotNull] IEvaluationOptions Clone();
  }

  public class EvaluationOptions : IEvaluationOptions
  {
    public bool AllowTargetInvoke { get; set; } = true;
    public bool AllowMethodEvaluation { get; set; } = true;
    public bool AllowInvokeWithCrossThreadDependency { get; set; }
    public bool AllowToStringCalls { get; set; } = true;
    public int EvaluationTimeout { get; set; } = 5000;
    public int MemberEvaluationTimeout { get; set; } = 5000;
    /// <summary>
    /// Defaults to Decimal, the enum's first member.
    /// </summary>
    public IntegerDisplayFormat IntegerDisplayFormat { get; set; }
    public bool GroupStaticMembers { get; set; } = true;
    /// <summary>
    /// Empty arrays rather than null keep the NotNull contract of the interface.
    /// </summary>
    public string[] NamespaceImports { get; set; } = new string[0];
    public string[] FormatSpecifiers { get; set; } = new string[0];

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the NamespaceImports and FormatSpecifiers
    /// arrays. Assign new arrays in a clone instead of editing the shared ones.
    /// </summary>
    public IEvaluationOptions Clone() => (EvaluationOptions) MemberwiseClone();
  }

  public enum DebugKind
  {
    Run,
    Attach,
    Dump,
  }

  /// <summary>
  /// How the session treats sources, symbols, exceptions and stepping, and the options of its evaluations.
  /// </summary>
  public interface IDebuggerSessionOptions
  {
    [NotNull] IEvaluationOptions EvaluationOptions { get; }
    DebugKind DebugKind { get; }
    bool EnableExternalSourceDebug { get; }
    bool EnableHeuristicPathResolve { get; }
    bool ProjectAssembliesOnly { get; }
    bool StepOverPropertiesAndOperators { get; }
    bool BreakOnUnhandledExceptions { get; }
    bool BreakOnUserUnhandledExceptions { get; }
    [NotNull] IReadonlyProperty<bool> ProcessExceptionsOutsideMyCode { get; }
    bool ShowReturnValues { get; }
    bool DisableJitOptimizationOnModuleLoad { get; }
    bool DisableDebugHeap { get; }
  }

  public class DebuggerSessionOptions : IDebuggerSessionOptions
  {
    /// <summary>
    /// Settable, and DebuggerSession.EvaluationOptions reads through to whatever object is here at
    /// the time.
    /// </summary>
    public IEvaluationOptions EvaluationOptions { get; set; } = new EvaluationOptions();
    public DebugKind DebugKind { get; set; }
    public bool EnableExternalSourceDebug { get; set; }
    public bool EnableHeuristicPathResolve { get; set; } = true;
    public bool ProjectAssembliesOnly { get; set; } = true;
    public bool StepOverPropertiesAndOperators { get; set; } = true;
    public bool BreakOnUnhandledExceptions { get; set; } = true;
    public bool BreakOnUserUnhandledExceptions { get; set; }
    /// <summary>
    /// Getter only: the property object stays the same while its value changes through it, so
    /// subscribers keep watching one object. The explicit interface member below exposes the same
    /// object read-only.
    /// </summary>
    public IViewableProperty<bool> ProcessExceptionsOutsideMyCode { get; } = new ViewableProperty<bool>(false);
    IReadonlyProperty<bool> IDebuggerSessionOptions.ProcessExceptionsOutsideMyCode => ProcessExceptionsOutsideMyCode;
    public bool ShowReturnValues { get; set; } = true;
    public bool DisableJitOptimizationOnModuleLoad { get; set; }
    public bool DisableDebugHeap { get; set; }
  }
}
