/*
 * Wraps soft-debugger event requests as binding break events, one for a breakpoint at an IL offset
 * in a method and one for an exception catchpoint on a type. Each passes its request and session
 * to the base class and answers two questions: is another binding the same one, and does it belong
 * to a given module.
 */
using JetBrains.Annotations;
using Mono.Debugging.Client.Breakpoints;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft.Breakpoints
{
  public class SoftDebuggerBindingBreakpointRequest : SoftDebuggerBindingRequestBase
  {
    public int Offset;
    public long MethodId;
    public long ModuleId;

    public override bool IsInternalBreakevent { get; }

    public SoftDebuggerBindingBreakpointRequest([NotNull] EventRequest request, int offset, long methodId, long moduleId, [NotNull] SoftDebuggerSession session, bool isInternalBreakpoint) : base(
      request, session)
    {
      Offset = offset;
      MethodId = methodId;
      ModuleId = moduleId;
      IsInternalBreakevent = isInternalBreakpoint;
    }

    public override bool Equals(IBindingBreakEvent<ModuleMirror> bindingBreakEvent)
    {
      var bp = bindingBreakEvent as SoftDebuggerBindingBreakpointRequest;
      // Sameness compares only offset and method id, so requests at offset 4 in method 17 match
      // whatever their ModuleId or internal flag.
      return bp != null && Offset == bp.Offset && MethodId == bp.MethodId;
    }

    public override bool ModuleEquals(ModuleMirror module)
    {
      return ModuleId == module.Id;
    }
  }

  public class SoftDebuggerBindingCatchpointRequest : SoftDebuggerBindingRequestBase
  {
    public TypeMirror Type { get; }

    /// <summary>
    /// Catchpoints always count as internal.
    /// </summary>
    public override bool IsInternalBreakevent => true;

    public SoftDebuggerBindingCatchpointRequest([NotNull] EventRequest request, [NotNull] TypeMirror type, [NotNull] SoftDebuggerSession session) : base(
      request, session)
    {
      Type = type;
    }

    public override bool Equals(IBindingBreakEvent<ModuleMirror> bindingBreakEvent)
    {
      if (bindingBreakEvent is SoftDebuggerBindingCatchpointRequest catchpoint)
        return Type.Id == catchpoint.Type.Id;

      return false;
    }

    /// <summary>
    /// A catchpoint belongs to the module that declares its exception type.
    /// </summary>
    public override bool ModuleEquals(ModuleMirror module)
    {
      return module.Id == Type.Module.Id;
    }
  }
}
