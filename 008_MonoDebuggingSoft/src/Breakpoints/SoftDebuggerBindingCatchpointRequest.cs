/*
 * Describes an exception catchpoint bound to one exception type, and it is always reported as
 * internal. Two catchpoints are equal when their types share an id. A module matches when its id
 * equals the id of the module declaring that type.
 */
using JetBrains.Lifetimes;
using Mono.Debugger.Soft;
using Mono.Debugging.Client.Breakpoints;
using JetBrains.Annotations;

namespace Mono.Debugging.Soft.Breakpoints
{
  public class SoftDebuggerBindingCatchpointRequest : SoftDebuggerBindingRequestBase
  {
    public TypeMirror Type { get; }

    public override bool IsInternalBreakevent => true;

    public SoftDebuggerBindingCatchpointRequest(Lifetime lifetime, [NotNull] EventRequest request, [NotNull] TypeMirror type, [NotNull] SoftDebuggerSession session)
      : base(lifetime, request, session)
    {
      Type = type;
    }

    /// <summary>
    /// Any other kind of binding, including a breakpoint request, is never equal to a catchpoint.
    /// </summary>
    public override bool Equals(IBindingBreakEvent<ModuleMirror> bindingBreakEvent)
    {
      var bpBreakEvent = bindingBreakEvent as SoftDebuggerBindingCatchpointRequest;
      if (bpBreakEvent != null)
        return Type.Id == bpBreakEvent.Type.Id;
      return false;
    }

    public override bool ModuleEquals(ModuleMirror module)
    {
      return module.Id == Type.Module.Id;
    }
  }
}
