/*
 * Immutable holders for the inputs needed to interpret one method: the metadata loader, the method
 * and its body, extra assembly bytes and, in the generic subclass, the receiver value. Values are
 * set only through the constructors, which check no argument.
 */
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  public class ExecutionDataBase
  {
    public MetadataLoader MetadataLoader { get; }

    public IMetadataMethod Method { get; }

    public IMethodBody MethodBody { get; }

    public byte[] AdditionalAssemblyToLoad { get; }


    public ExecutionDataBase(MetadataLoader metadataLoader, IMetadataMethod method, IMethodBody methodBody,
                             byte[] additionalAssemblyToLoad)
    {
      MetadataLoader = metadataLoader;
      Method = method;
      MethodBody = methodBody;
      AdditionalAssemblyToLoad = additionalAssemblyToLoad;
    }
  }

  public class TypeExecutionData<TValue>: ExecutionDataBase
  {
    /// <summary>
    /// TValue has no constraint, so the receiver can be any representation the caller uses.
    /// </summary>
    public TValue ThisObject { get; }

    public TypeExecutionData(MetadataLoader metadataLoader, IMetadataMethod method, IMethodBody methodBody,
                             byte[] additionalAssemblyToLoad, TValue thisObject):
      base(metadataLoader, method, methodBody, additionalAssemblyToLoad)
    {
      ThisObject = thisObject;
    }
  }
}
