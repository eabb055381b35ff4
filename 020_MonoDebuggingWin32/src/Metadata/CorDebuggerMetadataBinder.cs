/*
 * Converts types in both directions for the Cor debugger. ToMetadataType maps a runtime
 * ICorDebugType to its metadata form through the evaluation context's session. ToDebuggerType
 * constructs the runtime type from a metadata type within the given context.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation.Metadata;
using Mono.Debugging.Tools;
using Mono.Debugging.Tools.Impl;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Win32.Metadata
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorDebuggerMetadataBinder : IDebuggerMetadataBinder<CorEvaluationContext, ICorDebugType, IMetadataType>
  {
    public IMetadataType ToMetadataType(CorEvaluationContext context, ICorDebugType type)
    {
      return CorMetadataUtil.GetMetadataType(type, context.Session);
    }

    public ICorDebugType ToDebuggerType(CorEvaluationContext context, IMetadataType metadataType)
    {
      return CorMetadataUtil.ConstructCorType(metadataType, context);
    }
  }
  
  /// <summary>
  /// Adds no members, so it behaves exactly like MetadataTools.
  /// </summary>
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorMetadataTools : MetadataTools
  {
  }
}
