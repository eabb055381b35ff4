/*
 * Declares the persisted settings key for snapshot presentation, where namespace flattening
 * defaults to false.
 */
using System.Reflection;
using JetBrains.Application.Settings;

namespace JetBrains.dotCover.Interactive.Core.PresentationState.Model
{
  [SettingsKey(typeof(Missing), "SnapshotPresentation")]
  public class SnapshotPresentationSettings
  {
    [SettingsEntry(false, "FlattenNamespaces")]
    public readonly bool FlattenNamespaces;
  }
}
