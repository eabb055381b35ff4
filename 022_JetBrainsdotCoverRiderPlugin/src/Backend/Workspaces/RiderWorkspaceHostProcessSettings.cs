/*
 * Declares the application setting, under the dotCover settings root, for workspace host process
 * logging; it defaults to false.
 */
using JetBrains.Application.Settings;
using JetBrains.dotCover.RiderPlugin.Backend.Options;

namespace JetBrains.dotCover.RiderPlugin.Backend.Workspaces
{
  [SettingsKey(typeof(RiderDotCoverSettings), "External storage settings", KeyNameOverride = "ExternalStorage")]
  class RiderWorkspaceHostProcessSettings
  {
    [SettingsEntry(false, "Enable logging")]
    public readonly bool EnableLogging;
  }
}
