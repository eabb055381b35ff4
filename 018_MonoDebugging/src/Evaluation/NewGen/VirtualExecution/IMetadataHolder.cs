/*
 * Exposes the MetadataLoader that an implementer reads metadata through.
 */
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  public interface IMetadataHolder
  {
    MetadataLoader MetadataLoader { get; }
  }
}
