using JetBrains.DataFlow;
using JetBrains.dotCover.Ide.Core.Highlighting.Model.Interface;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.dotCover.Workspace;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Ide.Core.Highlighting.Model
{
  /// <summary>
  /// A snapshot's highlighting starts as the setting says; switching it for one snapshot leaves the setting as it is.
  /// </summary>
  [SnapshotClientModelComponent]
  internal class SnapshotHighlightingState : ISnapshotHighlightingState
  {
    public SnapshotHighlightingState(Lifetime lifetime, ISnapshotSettingsProvider snapshotSettingsProvider)
    {
      var enabledByDefault = snapshotSettingsProvider.GetValueProperty<HighlightingSettings, bool>(lifetime, s => s.HighlightingEnabledByDefault);
      HighlightingEnabled = new Property<bool>(lifetime, "SnapshotHighlightingState.HighlightingEnabled", enabledByDefault.Value);
    }

    public IProperty<bool> HighlightingEnabled { get; }
  }
}
