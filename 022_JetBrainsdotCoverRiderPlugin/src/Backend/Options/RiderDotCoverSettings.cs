/*
 * Declares an empty settings key class, with Missing as its parent key type.
 */
using System.Reflection;
using JetBrains.Application.Settings;

namespace JetBrains.dotCover.RiderPlugin.Backend.Options
{
  [SettingsKey(typeof(Missing), "dotCover plugin settings")]
  internal class RiderDotCoverSettings
  {
  }
}
