/*
 * Outdates a module's metadata, and computes IL hashes for a runtime module from lazily loaded
 * metadata.
 */
using System;
using DORSANEX.Plugin.Metadata;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public interface IOutdater
  {
    void Outdate(IModuleMetadata module);

    void CalculateIlHashes(Lazy<IModuleMetadata> metadata, RuntimeModule module);
  }
}
