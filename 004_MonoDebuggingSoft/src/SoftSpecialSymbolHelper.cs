/*
 * Answers name and visibility questions for the special-symbol logic. Using the module's symbol
 * reader, it also decides whether a hoisted state-machine field is in scope at the current frame's
 * IL offset.
 */
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.ManagedSymbols;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftSpecialSymbolHelper : SpecialSymbolHelper<SoftEvaluationContext, TypeMirror, FieldInfoMirror, LocalVariable>
  {
    public override bool IsPublicType(TypeMirror type)
    {
      return type.IsPublic;
    }

    /// <summary>
    /// Returns false only when scope data exists for the index and the offset lies outside it. A
    /// missing method, reader, symbol method or scope data, or an index past the array, all count
    /// as in scope. Example: scope 10..40 gives false at offset 50 and true at 40, since both ends
    /// are inclusive.
    /// </summary>
    protected override bool FieldScopeMatchesCurrentIP(SoftEvaluationContext ctx, int fieldScopeIndex0Based)
    {
      var currentFrame = ctx.Frame;
      var method = currentFrame.Method;
      if (method == null)
      {
        return true;
      }

      var moduleInfo = ctx.Session.AppDomainsManager.GetOrCreateModuleInfo(method.DeclaringType.Module);
      var reader = moduleInfo.Reader;
      if (reader == null)
      {
        return true;
      }

      // Symbols are looked up by the method's metadata token.
      IManagedSymbolMethod managedMethod = reader.GetMethod((uint) method.MetadataToken);
      if (managedMethod == null)
      {
        return true;
      }

      StateMachineHoistedLocalScopesData customDebugInformationInformation = managedMethod.StateMachineHoistedLocalScopes;
      if (customDebugInformationInformation == null)
      {
        return true;
      }

      StateMachineHoistedLocalScope[] scopes = customDebugInformationInformation.Scopes;

      if (fieldScopeIndex0Based < scopes.Length)
      {
        StateMachineHoistedLocalScope checkScope = scopes[fieldScopeIndex0Based];
        if (checkScope.StartOffset > currentFrame.Location.ILOffset
            || checkScope.EndOffset < currentFrame.Location.ILOffset)
        {
          return false;
        }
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
  }
}
