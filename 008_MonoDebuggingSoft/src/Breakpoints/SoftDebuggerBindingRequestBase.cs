using System;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using Mono.Debugger.Soft;
using Mono.Debugging.Client.Breakpoints;

namespace Mono.Debugging.Soft.Breakpoints
{
  /// <summary>
  /// A break event bound in the runtime: an event request (breakpoint or exception) of one module. Disposing it, or
  /// the end of its lifetime, removes the request.
  /// </summary>
  public abstract class SoftDebuggerBindingRequestBase : IBindingBreakEvent<ModuleMirror>
  {
    private bool myDisposed;

    protected SoftDebuggerBindingRequestBase(Lifetime lifetime, [NotNull] EventRequest request, [NotNull] SoftDebuggerSession session)
    {
      Request = request;
      Session = session;
      DebuggerBreakEvent = new DebuggerBreakEvent<EventRequest>(request);
      lifetime.OnTermination(Dispose);
    }

    [NotNull] public EventRequest Request { get; }
    [NotNull] protected SoftDebuggerSession Session { get; }
    public IDebuggerBreakEvent DebuggerBreakEvent { get; }
    public abstract bool IsInternalBreakevent { get; }

    public bool Enabled
    {
      get => Request.Enabled;
      set
      {
        if (myDisposed || Request.Enabled == value)
          return;
        Request.Enabled = value;
      }
    }

    public abstract bool ModuleEquals(ModuleMirror module);

    public abstract bool Equals(IBindingBreakEvent<ModuleMirror> bindingBreakEvent);

    public override bool Equals(object obj) => obj is IBindingBreakEvent<ModuleMirror> other && Equals(other);

    public override int GetHashCode() => GetType().GetHashCode();

    public void Dispose()
    {
      if (myDisposed)
        return;
      myDisposed = true;
      try
      {
        Request.Disable();
      }
      catch (Exception e) when (e is CommandException || e is VMDisconnectedException || e is InvalidOperationException || e is ObjectDisposedException)
      {
        // The debuggee is gone, or the request with it.
      }
    }
  }
}
