using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// Evaluation in one frame of a stopped thread: values are read from the frame, and functions run on its thread.
  /// </summary>
  public class CorEvaluationContext : CorEvaluationContextBase
  {
    private readonly CorDebuggerSession mySession;
    private ICorDebugThread myThread;
    private ICorDebugEval myEval;

    public CorEvaluationContext([NotNull] CorDebuggerSession session, [NotNull] IStackFrame<ICorDebugFrame> frame,
      [NotNull] IEvaluationOptions options, bool isCallStackFrame) : base(options)
    {
      mySession = session;
      StackFrame = frame;
      IsCallStackFrame = isCallStackFrame;
    }

    [NotNull] public new CorDebuggerSession Session => mySession;

    protected override IDebuggerSessionInternal GetSession() => mySession;

    [NotNull] public IStackFrame<ICorDebugFrame> StackFrame { get; }

    /// <summary>The context was made for a frame of a thread's call stack.</summary>
    public bool IsCallStackFrame { get; }

    [NotNull] public ICorDebugFrame Frame => StackFrame.Frame;

    [NotNull] public ICorDebugThread Thread => myThread ?? (myThread = Frame.GetThread());

    [NotNull] public ICorDebugFunction Function => Frame.GetFunction();

    /// <summary>The evaluation object of the thread, made on first use; it creates values in the debuggee.</summary>
    [NotNull] public ICorDebugEval Eval => myEval ?? (myEval = Thread.CreateEval());

    public override ulong AppDomainId => Thread.GetAppDomain().GetID();

    [NotNull]
    public ICorDebugValue RuntimeInvoke(CorMethodCall.FunctionOrClass target, [NotNull] ICorDebugType[] typeArgs,
      [CanBeNull] ICorDebugValue thisObj, [NotNull] ICorDebugValue[] args) =>
      mySession.RuntimeInvoke(this, target, typeArgs, thisObj, args);
  }

  /// <summary>
  /// Lets CorEvaluationContext.Session be typed as the ICorDebug session.
  /// </summary>
  public abstract class CorEvaluationContextBase : EvaluationContext
  {
    protected CorEvaluationContextBase([NotNull] IEvaluationOptions options) : base(options)
    {
    }

    public sealed override IDebuggerSessionInternal Session => GetSession();

    protected abstract IDebuggerSessionInternal GetSession();
  }
}
