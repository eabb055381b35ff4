/*
 * Abstract base for items that carry a list of RdProjectMetadata, serialized through Polymorphic
 * read and write delegates that resolve the concrete subtype. The list is required, and the
 * constructor stores the caller's list itself rather than a copy.
 */
namespace JetBrains.Platform.MsBuildModel
{
  public abstract class RdItemWithMetadata
  {
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdItemWithMetadata> Read = JetBrains.Platform.RdFramework.Impl.Polymorphic<RdItemWithMetadata>.Read;
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdItemWithMetadata> Write = JetBrains.Platform.RdFramework.Impl.Polymorphic<RdItemWithMetadata>.Write;
    
    public System.Collections.Generic.List<RdProjectMetadata> Metadata { get; private set; }
    
    
    protected RdItemWithMetadata(System.Collections.Generic.List<RdProjectMetadata> metadata)
    {
      if (metadata == null) throw new System.ArgumentNullException("metadata");
      
      Metadata = metadata;
    }
  }
}
