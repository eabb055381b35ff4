/*
 * Adapts the shared special-symbol helper to the CLR debugging API. It reads names and public
 * visibility straight from metadata and symbol objects. It also decides whether a hoisted
 * state-machine field is in scope at the current frame's IL offset. Wherever that scope cannot be
 * determined, the field is treated as in scope.
 */
using Autofac;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Diagnostics;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Debugger.Common.ManagedSymbols;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.ClrDebugging;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof (CorDebuggerType))]
  public class CorSpecialSymbolHelper :
    SpecialSymbolHelper<CorEvaluationContext, IMetadataTypeInfo, IMetadataField, IManagedLocalVariable>
  {
    /// <summary>
    /// A metadata type that yields no type info is reported as not generated, so null is never
    /// passed to the base check.
    /// </summary>
    public bool IsGeneratedType(IMetadataType type)
    {
      var typeInfo = type.GetTypeInfoForMetadataType();
      return typeInfo != null && base.IsGeneratedType(typeInfo);
    }

    /// <summary>
    /// Each early exit returns true: a non-IL frame, a failed GetIP, an offset with no mapping, a
    /// method without symbols, missing hoisted-scope data, or an index past the scope list. With
    /// these exits the field stays visible rather than being hidden when its scope is unknown.
    /// </summary>
    unsafe protected override bool FieldScopeMatchesCurrentIP(CorEvaluationContext ctx, int fieldScopeIndex0Based)
    {
      ICorDebugFrame frame = ctx.Frame;
      var iLFrame = frame.QI<ICorDebugILFrame>();
      if (iLFrame == null)
      {
        return true;
      }

      CorDebugMappingResult mappingResult;
      uint ipPtr;
      // With MAPPING_NO_INFO or MAPPING_UNMAPPED_ADDRESS, ipPtr is not a usable IL offset, so it
      // is not compared against scope bounds.
      if (HResultHelpers.FAILED(iLFrame.GetIP(out ipPtr, out mappingResult)) ||
          mappingResult == CorDebugMappingResult.MAPPING_NO_INFO ||
          mappingResult == CorDebugMappingResult.MAPPING_UNMAPPED_ADDRESS)
      {
        return true;
      }

      IManagedSymbolMethod methodBeingDebugged =
        CorSymbolUtil.GetSymbolMethod(frame.GetFunction(), ctx.Session);
      if (methodBeingDebugged == null)
      {
        return true;
      }


      var stateMachineHoistedLocalScopesData = methodBeingDebugged.StateMachineHoistedLocalScopes;
      if (stateMachineHoistedLocalScopesData == null || fieldScopeIndex0Based >= stateMachineHoistedLocalScopesData.Scopes.Count)
      {
        return true;
      }

      StateMachineHoistedLocalScope fieldScope = stateMachineHoistedLocalScopesData.Scopes[fieldScopeIndex0Based];
      // Both bounds are inclusive. For a scope of 10..25, an IP of 25 matches and an IP of 26 does
      // not.
      return ipPtr >= fieldScope.StartOffset && ipPtr <= fieldScope.EndOffset;
    }

    public override bool IsPublicType(IMetadataTypeInfo type)
    {
      return type.IsPublic;
    }

    public override string GetTypeName(IMetadataTypeInfo type)
    {
      return type.Name;
    }

    public override string GetFieldName(IMetadataField field)
    {
      return field.Name;
    }

    public override string GetLocalName(IManagedLocalVariable local)
    {
      return local.Name;
    }
  }
}
