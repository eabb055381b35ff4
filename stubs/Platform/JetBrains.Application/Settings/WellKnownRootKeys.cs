// Stand-in for the IDE platform's settings schema (JetBrains.Application.Settings.WellKnownRootKeys): the root keys
// under which settings keys sit. Plain markers.
using System.Reflection;

namespace JetBrains.Application.Settings
{
  public static class WellKnownRootKeys
  {
    [SettingsKey(typeof(Missing), "Environment settings")]
    public class EnvironmentSettings
    {
    }
  }
}
