/*
 * Wraps a named debuggee value, such as this, with fixed display flags and an optional metadata
 * type. Reads return the wrapped value, and writes go through SetValue on it. Type works out the
 * value's type with fallbacks.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using SharpGen.Runtime;

namespace Mono.Debugging.Win32
{
  public class VariableReference : ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    private readonly ICorValue var;
    [CanBeNull]
    private readonly IMetadataType metadataType;
    private readonly ObjectValueFlags flags;
    private readonly string name;

    public VariableReference(CorObjectAdaptor adapter, CorEvaluationContext ctx, ICorValue var, [CanBeNull] IMetadataType metadataType, string name, ObjectValueFlags flags)
      : base(adapter, ctx)
    {
      this.flags = flags;
      this.var = var;
      this.metadataType = metadataType;
      this.name = name;
    }

    public override ICorValue Value
    {
      get => this.var;
      set => this.var.SetValue((CorObjectAdaptor) this.Adapter, this.Context, value);
    }

    public override string Name => this.name;

    public override ICorDebugType Type
    {
      get
      {
        ICorDebugValue corDebugValue = this.var.Value;
        ICorDebugType result;
        // The live value's exact type comes first. If the value is null or GetExactTypeSafe fails,
        // the metadata type is used. Without a metadata type, the type falls back to
        // System.Object.
        if ((ComObject) corDebugValue != (ComObject) null && HResultHelpers.SUCCEEDED(corDebugValue.GetExactTypeSafe(out result)))
          return result;
        return this.metadataType != null ? this.metadataType.ConstructCorType(this.Context) : this.Adapter.GetType(this.Context, "System.Object");
      }
    }

    public override ObjectValueFlags Flags => this.flags;
  }
}
