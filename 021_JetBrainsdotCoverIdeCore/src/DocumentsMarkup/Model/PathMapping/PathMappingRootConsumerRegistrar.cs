/*
 * Ties one path-mapping root consumer to the provider when the component is created, for as long
 * as the given lifetime lasts.
 */
using System;
using JetBrains.Annotations;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup.PathMapping;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.PathMapping
{
  [SnapshotClientModelComponent]
  internal class PathMappingRootConsumerRegistrar
  {
    public PathMappingRootConsumerRegistrar([NotNull] Lifetime lifetime, [NotNull] IPathMappingRootProvider pathMappingRootProvider, [NotNull] IPathMappingRootConsumer pathMappingRootConsumer)
    {
      if (pathMappingRootProvider == null)
        throw new ArgumentNullException(nameof(pathMappingRootProvider));
      if (pathMappingRootConsumer == null)
        throw new ArgumentNullException(nameof(pathMappingRootConsumer));

      // The provider removes the consumer again when this lifetime terminates, so nothing needs
      // undoing here.
      pathMappingRootProvider.RegisterPathMappingRootConsumer(lifetime, pathMappingRootConsumer);
    }
  }
}
