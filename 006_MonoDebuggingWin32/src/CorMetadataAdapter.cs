/*
 * Adapts the CorDebug API to the shared metadata-based object adapter by mapping the current
 * frame's function, debug types and values to metadata methods, type infos and fields. Lookups go
 * through CorMetadataUtil with the debugger session, and the base adapter calls these overrides
 * during evaluation.
 */
using System;
using System.Linq;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorMetadataAdapter : MetadataObjectAdapter<CorEvaluationContext, ICorDebugType, ICorValue, IMetadataTypeInfo,
    IMetadataMethod, IMetadataField, IMetadataParameter, Debugger.Common.ManagedSymbols.IManagedLocalVariable>
  {
    private readonly CorDebuggerSession session;

    public CorMetadataAdapter(CorDebuggerSession session, CorObjectAdaptor adaptor, CorValueReferenceFactory referenceFactory,
      ISpecialSymbolHelper<CorEvaluationContext, IMetadataTypeInfo, IMetadataField, Debugger.Common.ManagedSymbols.IManagedLocalVariable> specialSymbolHelper, ILogger logger)
      : base(adaptor, referenceFactory, specialSymbolHelper, logger)
    {
      this.session = session;
    }

    /// <summary>
    /// Resolves the frame's function through the session's metadata; yields null when no method
    /// info is found.
    /// </summary>
    protected override IMetadataMethod GetCurrentMethod(CorEvaluationContext context)
    {
      ICorDebugFunction corDebugFunction = context.Function;
      var methodInfo = CorMetadataUtil.GetMethodInfo(corDebugFunction, session);
      return methodInfo?.Method;
    }

    protected override IMetadataTypeInfo GetDeclaringType(IMetadataMethod method)
    {
      return method.DeclaringType;
    }

    protected override bool IsStatic(IMetadataMethod method)
    {
      return method.IsStatic;
    }

    /// <summary>
    /// In an IL frame, argument 0 is the implicit 'this' of an instance method. A non-IL frame
    /// yields null, and so does a failing GetArgument, which is only logged at verbose level.
    /// </summary>
    protected override ICorValue GetPhysicalThisImpl(CorEvaluationContext ctx)
    {
      var activeILFrame = ctx.Frame.QI<ICorDebugILFrame>();
      if (activeILFrame == null)
        return null;
      int getArgRes = activeILFrame.GetArgument(0, out var value);
      if (HResultHelpers.FAILED(getArgRes))
      {
        Logger.Verbose("Could not to get 'this': " + HResultHelpers.GetFullMessageForHr((HResults)getArgRes));
        return null;
      }
      return SimpleCorValue.Create(value);
    }

    /// <summary>
    /// Converts the runtime type to its metadata type first, then to the type info that the base
    /// adapter works with.
    /// </summary>
    protected override IMetadataTypeInfo ToMetadataType(CorEvaluationContext context, ICorDebugType type)
    {
      IMetadataType metadataType = CorMetadataUtil.GetMetadataType(type, session);
      return MetadataUtil.GetTypeInfoForMetadataType(metadataType);
    }

    protected override System.Collections.Generic.IReadOnlyCollection<IMetadataField> GetFields(IMetadataTypeInfo type)
    {
      return type.GetFields();
    }

    /// <summary>
    /// Walks base classes and implemented interfaces recursively and returns the full name of the
    /// first one whose fully qualified name matches exactly, so a generic base yields its
    /// constructed name. Non-class types and a missing match give null.
    /// </summary>
    public override string GetInstantiationNameForBaseType(CorEvaluationContext ctx, ICorDebugType type, string typeFqnToSearch)
    {
      IMetadataType metadataType = CorMetadataUtil.GetMetadataType(type, ctx.Session);
      if (!(metadataType is IMetadataClassType mct))
        return null;

      var baseTypes = mct.GetBaseTypesAndInterfacesRecursive();
      var baseType = baseTypes.FirstOrDefault(x => x.Type.FullyQualifiedName.Equals(typeFqnToSearch));

      return baseType?.FullName;
    }
  }
}
