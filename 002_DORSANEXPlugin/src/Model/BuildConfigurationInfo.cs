/*
 * Pairs a build configuration id with a name.
 */
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Model
{
  public struct BuildConfigurationInfo
  {
    public BuildConfigurationId Identity;
    public string Name;
  }
}
