/*
 * Supplies names and visibility for types, fields and locals, and decides whether a hoisted
 * state-machine field is in scope at the frame's IL offset.
 */
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftSpecialSymbolHelper : SpecialSymbolHelper<SoftEvaluationContext, TypeMirror, FieldInfoMirror,
    LocalVariable>
  {
    /// <summary>
    /// Treats the field as in scope whenever data is missing: no method, no symbol reader, no
    /// symbol method, no hoisted scopes, or an index past the scope list.
    /// </summary>
    protected override bool FieldScopeMatchesCurrentIP(SoftEvaluationContext ctx, int fieldScopeIndex0Based)
    {
      var frame = ctx.Frame;
      var method = frame.Method;
      if (method == null)
      {
        return true; // native frame
      }

      var moduleInfo = ctx.Session.AppDomainsManager.GetOrCreateModuleInfo(method.DeclaringType.Module);
      var symbolReader = moduleInfo.Reader;
      if (symbolReader == null)
        return true;

      var symbolMethod = symbolReader.GetMethod((uint)method.MetadataToken);
      if (symbolMethod == null)
        return true;

      var scopesData = symbolMethod.StateMachineHoistedLocalScopes;
      if (scopesData == null)
        return true; // not a state machine

      var scopes = scopesData.Scopes;
      if (fieldScopeIndex0Based < scopes.Count)
      {
        var scope = scopes[fieldScopeIndex0Based];
        // Out of scope only when the offset lies outside the inclusive range from StartOffset to
        // EndOffset. E.g. scope 10–20 gives false at offset 21 and true at offset 20.
        if (scope.StartOffset > frame.Location.ILOffset ||
            scope.EndOffset < frame.Location.ILOffset)
          return false;
      }

      return true;
    }

    public override string GetTypeName(TypeMirror type)
    {
      return type.Name;
    }

    public override string GetFieldName(FieldInfoMirror field)
    {
      return field.Name;
    }

    public override string GetLocalName(LocalVariable local)
    {
      return local.Name;
    }

    public override bool IsPublicType(TypeMirror type)
    {
      return type.IsPublic;
    }
  }
}
