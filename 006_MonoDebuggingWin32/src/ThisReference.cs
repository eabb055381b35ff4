/*
 * Models the implicit this variable and decides whether its members may be prioritized for
 * display.
 */
using System;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Client;
using SharpGen.Runtime;

namespace Mono.Debugging.Win32
{
  public class ThisReference : VariableReference
  {
    public ThisReference(CorObjectAdaptor adapter, CorEvaluationContext ctx, ICorValue var, ObjectValueFlags flags)
      : base(adapter, ctx, var, null, "this", flags)
    {
    }

    protected override bool MembersCanBePrioritized()
    {
      // A missing type means no prioritization. Without a Cor adapter and session, the base class
      // decides. Otherwise, types that SpecialSymbolHelper reports as generated are also excluded.
      ICorDebugType debugType = this.Type;
      if ((ComObject) debugType == (ComObject) null)
        return false;
      if (!(this.Adapter is CorObjectAdaptor adapter) || !(adapter.Session is CorDebuggerSession session))
        return base.MembersCanBePrioritized();
      IMetadataType metadataType = debugType.GetMetadataType(session);
      return base.MembersCanBePrioritized() && !adapter.SpecialSymbolHelper.IsGeneratedType(metadataType);
    }
  }
}
