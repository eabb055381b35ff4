/*
 * Declares two general coverage settings under the environment settings root; both are off by
 * default.
 */
using JetBrains.Application.Settings;

namespace JetBrains.dotCover.Interactive.Core.Settings.Model.Interface
{
  [SettingsKey(typeof(WellKnownRootKeys.EnvironmentSettings), "Coverage general settings")]
  public class GeneralSettingsKey
  {
    [SettingsEntry(false, "Start the workspace host process in debug mode")]
    public readonly bool EnableWorkspaceHostDebugInternal;

    [SettingsEntry(false, "Map the source files recorded in snapshots to the open solution's folder")]
    public readonly bool EnableSnapshotFilesMapping;
  }
}
