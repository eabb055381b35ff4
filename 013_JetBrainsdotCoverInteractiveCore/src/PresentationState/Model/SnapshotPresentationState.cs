/*
 * Implements the presentation state by backing FlattenNamespaces with an in-memory property that
 * is bound both ways to the stored snapshot setting. Changes made in the UI are saved, and changes
 * to the setting reach subscribers.
 */
using JetBrains.dotCover.Interactive.Core.PresentationState.Model.Interface;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.DataFlow;
using JetBrains.dotCover.Workspace;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.PresentationState.Model
{
  [SnapshotClientModelComponent]
  internal class SnapshotPresentationState : ISnapshotPresentationState
  {
    public SnapshotPresentationState(Lifetime lifetime, ISnapshotSettingsProvider snapshotSettingsProvider)
    {
      FlattenNamespaces = new Property<bool>(lifetime, "SnapshotPresentationState.FlattenNamespaces");

      var property = snapshotSettingsProvider.GetValueProperty<SnapshotPresentationSettings, bool>(lifetime, s => s.FlattenNamespaces);
      // The property must be created before this call because the binding links the existing
      // instance to the settings value.
      PropertyBinding.CreateBidirectional(lifetime, property, FlattenNamespaces);
    }

    public IProperty<bool> FlattenNamespaces { get; }
  }
}
