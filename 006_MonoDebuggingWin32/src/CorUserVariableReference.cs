/*
 * Decides whether a user variable reference created for an object ID still points at something
 * usable in CorDebug.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Evaluation;
#pragma warning disable 618

namespace Mono.Debugging.Win32
{
  public class CorUserVariableReference : UserVariableReference<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    public CorUserVariableReference(IObjectValueAdaptor<CorEvaluationContext, ICorDebugType, ICorValue> adapter, CorEvaluationContext ctx, string name, ICorDebugType type) : base(adapter, ctx, name, type)
    {
    }

    protected override bool IsValid()
    {
      // A missing current value is invalid. A value that is not a reference counts as valid, and a
      // reference stays valid only while Dereference succeeds.
      if (CurrentValue == null)
        return false;
      
      //NetCoreDbg return undereferencable value that we cannot check, so instead we return true every time
      var val = CurrentValue.Value.QI<ICorDebugReferenceValue>();
      
      if (val == null)
        return true;
      
      var hr = val.Dereference(out _);
      
      return hr.IsSuccessful();
    }
  }
}
