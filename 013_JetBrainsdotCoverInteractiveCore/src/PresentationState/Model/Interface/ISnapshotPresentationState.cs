/*
 * Exposes a snapshot's presentation option, whether namespaces are flattened, as an observable
 * property that is never null.
 */
using JetBrains.DataFlow;
using JetBrains.Annotations;

namespace JetBrains.dotCover.Interactive.Core.PresentationState.Model.Interface
{
  public interface ISnapshotPresentationState
  {
    [NotNull]
    IProperty<bool> FlattenNamespaces { get; }
  }
}
