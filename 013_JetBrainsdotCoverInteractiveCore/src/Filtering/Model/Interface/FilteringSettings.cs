/*
 * Declares the filtering options stored under environment settings, with their defaults: system
 * and non-solution assemblies excluded, and auto properties kept in results.
 */
namespace JetBrains.dotCover.Interactive.Core.Filtering.Model.Interface
{
  using Application.Settings;

  [SettingsKey(typeof(WellKnownRootKeys.EnvironmentSettings), "Filtering settings")]
  public class FilteringSettings
  {
    [SettingsEntry(true, "Exclude system assemblies")]
    public readonly bool ExcludeSystemAssemblies;

    [SettingsEntry(true, "Exclude non-solution assemblies")]
    public readonly bool ExcludeNonSolutionAssemblies;

    [SettingsEntry(false, "If enabled, auto properties will not be taken into account in coverage results")]
    public readonly bool HideAutoProperties;

    /// <summary>
    /// Keyed by a file or directory mask, with a bool value stored for each mask.
    /// </summary>
    [SettingsIndexedEntry("Files and directories masks to exclude from coverage results")]
    public IIndexedEntry<string, bool> FileMasksToExclude;
  }
}
