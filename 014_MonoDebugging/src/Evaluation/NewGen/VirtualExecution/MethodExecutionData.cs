using JetBrains.Metadata.Reader.API;

using Mono.Debugging.Client;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution {
  /// <summary>
  /// Holds what is needed to interpret one method: its metadata, body, the module and token of the
  /// calling context, and optional assembly bytes to load first.
  /// </summary>
  public class MethodExecutionData {
    public MethodExecutionData(MetadataLoader metadataLoader, IMetadataMethod method,
      IMethodBody methodBody, byte[] additionalAssemblyToLoad,
      AppDomainsInfo.ModuleMetadata contextMethodModule, int contextMethodToken) {
      MetadataLoader = metadataLoader;
      Method = method;
      MethodBody = methodBody;
      AdditionalAssemblyToLoad = additionalAssemblyToLoad;
      ContextMethodModule = contextMethodModule;
      ContextMethodToken = contextMethodToken;
    }

    public MetadataLoader MetadataLoader { get; }
    public IMetadataMethod Method { get; }
    public IMethodBody MethodBody { get; }
    public byte[] AdditionalAssemblyToLoad { get; }
    public AppDomainsInfo.ModuleMetadata ContextMethodModule { get; }
    public int ContextMethodToken { get; }
  }
}
