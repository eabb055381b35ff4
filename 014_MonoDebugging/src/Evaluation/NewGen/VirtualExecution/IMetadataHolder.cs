/*
 * Exposes a MetadataLoader through a read-only property.
 */
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  public interface IMetadataHolder
  {
    MetadataLoader MetadataLoader { get; }
  }
}
