/*
 * Top-level storage that lists the known build configurations and returns the storage for one of
 * them.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model;

namespace DORSANEX.Plugin.Dal.Storage
{
  public interface IStorage
  {
    ICollection<BuildConfigurationInfo> GetBuildConfigurations();

    IBuildConfigurationStorage GetBuildConfigurationStorage(BuildConfigurationInfo buildConfigurationInfo);
  }
}
