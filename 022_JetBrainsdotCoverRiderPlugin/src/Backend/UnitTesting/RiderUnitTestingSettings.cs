/*
 * Declares the application setting, under the dotCover settings root, for keeping intermediate
 * coverage results; it defaults to false.
 */
using JetBrains.Application.Settings;
using JetBrains.dotCover.RiderPlugin.Backend.Options;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting
{
  [SettingsKey(typeof(RiderDotCoverSettings), "Unit Testing settings", KeyNameOverride = "UnitTesting")]
  class RiderUnitTestingSettings
  {
    [SettingsEntry(false, "Keep intermediate coverage results")]
    public readonly bool KeepIntermediateCoverageResults;
  }
}
