/*
 * Execution data for virtual execution that also records which method's frame supplies the
 * context, as a debugger module plus a metadata token.
 */
using Debugger.Common.MetadataAndPdb;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution {
  public class MethodExecutionData : ExecutionDataBase {
    public MethodExecutionData(MetadataLoader metadataLoader, IMetadataMethod method,
      IMethodBody methodBody, byte[] additionalAssemblyToLoad,
      DebuggerModuleMetadata contextMethodModule, int contextMethodToken)
      : base(metadataLoader, method, methodBody, additionalAssemblyToLoad) {
      ContextMethodDebuggerModule = contextMethodModule;
      ContextMethodToken = contextMethodToken;
    }

    public DebuggerModuleMetadata ContextMethodDebuggerModule { get; }
    /// <summary>
    /// Stored as a raw int and cast to MetadataToken only when ContextMethod is read, so each read
    /// repeats the lookup and yields null when the token resolves to nothing.
    /// </summary>
    public int ContextMethodToken { get; }

    /// <summary>
    /// The method of the frame the expression is evaluated in, read from its module by token.
    /// </summary>
    public IMetadataMethod ContextMethod =>
      ContextMethodDebuggerModule.MetadataAssembly.Internals.GetMethodFromToken((MetadataToken) ContextMethodToken)?.Method;
  }
}
