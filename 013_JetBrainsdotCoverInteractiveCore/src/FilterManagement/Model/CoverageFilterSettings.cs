using JetBrains.Application.Settings;

namespace JetBrains.dotCover.Interactive.Core.FilterManagement.Model
{
  /// <summary>
  /// One filter a line. Coverage filters: "+module;class;function[;process]" includes, "-…" excludes. Attribute
  /// filters: an attribute class mask. A line starting with '#' is a disabled filter.
  /// </summary>
  [SettingsKey(typeof(WellKnownRootKeys.EnvironmentSettings), "Coverage filters")]
  public class CoverageFilterSettings
  {
    [SettingsEntry("", "Coverage filters")]
    public readonly string CoverageFilters;

    [SettingsEntry("", "Attribute filters")]
    public readonly string AttributeFilters;
  }
}
