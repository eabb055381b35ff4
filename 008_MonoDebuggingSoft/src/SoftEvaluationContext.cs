using JetBrains.Annotations;
using Mono.Debugger.Soft;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// Evaluation in a frame of a thread of the soft debugger's debuggee: the frame's locals, arguments and this, its
  /// application domain, and the thread that runs the calls.
  /// </summary>
  public class SoftEvaluationContext : SoftEvaluationContextBase
  {
    public SoftEvaluationContext([NotNull] SoftDebuggerSession session, [NotNull] IStackFrame<StackFrame> frame, [NotNull] IEvaluationOptions options)
      : base(options)
    {
      Session = session;
      StackFrame = frame;
      Thread = frame.Frame.Thread;
      Domain = frame.Frame.Domain;
    }

    [NotNull] public new SoftDebuggerSession Session { get; }
    [NotNull] public IStackFrame<StackFrame> StackFrame { get; }
    /// <summary>
    /// The runtime's frame. A call in the debuggee makes the runtime's frame objects invalid; the call stack reads them
    /// again once the debuggee ran, so this is always a valid one.
    /// </summary>
    [NotNull] public StackFrame Frame => StackFrame.Frame;
    [NotNull] public ThreadMirror Thread { get; }
    [NotNull] public AppDomainMirror Domain { get; private set; }

    /// <summary>A copy of the context that evaluates in another application domain (of an object read from there).</summary>
    [NotNull]
    public SoftEvaluationContext WithDomain([NotNull] AppDomainMirror domain)
    {
      var copy = (SoftEvaluationContext) Clone();
      copy.Domain = domain;
      return copy;
    }

    public override ulong AppDomainId => (ulong) Domain.Id;

    protected override IDebuggerSessionInternal SessionInternal => Session;
  }

  /// <summary>
  /// Lets <see cref="SoftEvaluationContext.Session"/> be the soft session itself while the context is an
  /// <see cref="EvaluationContext"/>, whose session is the common one.
  /// </summary>
  public abstract class SoftEvaluationContextBase : EvaluationContext
  {
    protected SoftEvaluationContextBase([NotNull] IEvaluationOptions options) : base(options)
    {
    }

    public sealed override IDebuggerSessionInternal Session => SessionInternal;

    [NotNull] protected abstract IDebuggerSessionInternal SessionInternal { get; }
  }
}
