using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.UnityService.Parameters
{
  /// <summary>
  /// What the Unity coverage service is started with (written as JSON to its config file): the editor to start and
  /// its arguments, the folder where the service leaves its connection files, and the filters of the coverage it
  /// collects.
  /// </summary>
  public class UnityServiceConfigParameters
  {
    public string UnityPath { get; set; }
    public string UnityArgs { get; set; }
    public string ConnectionsFolderPath { get; set; }
    public CoverageFilterSet CoverageFilters { get; set; }
    public AttributeFilterSet AttributeFilters { get; set; }
  }
}
