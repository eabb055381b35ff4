using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Settings;

namespace JetBrains.dotCover.Ide.Core.Highlighting.Model.Interface
{
  /// <summary>
  /// Settings related to coverage data visualization.
  /// </summary>
  [SettingsKey(typeof(WellKnownRootKeys.EnvironmentSettings), "Coverage Highlighting")]
  public class HighlightingSettings
  {
    /// <summary>
    /// Controls whether highlighting is shown by default.
    /// </summary>
    [SettingsEntry(true, "HighlightingEnabledByDefault")]
    public readonly bool HighlightingEnabledByDefault;

    /// <summary>
    /// Controls whether unit test colors should be applied to dotCover highlighting lines.
    /// </summary>
    [SettingsEntry(true, "ConsiderUnitTestResultsInHighlightingColors")]
    public readonly bool ConsiderUnitTestResultsInHighlightingColors;

    /// <summary>
    /// Controls the highlighting mode.
    /// </summary>
    [SettingsEntry(HighlightingMode.OnlyMarkers, "HighlightingMode")]
    public readonly HighlightingMode HighlightingMode;

    /// <summary>
    /// Controls whether geometric shape marker icons should be used.
    /// </summary>
    [SettingsEntry(false, "UseShapedMarkers")]
    public readonly bool UseShapedMarkers;
  }
}
