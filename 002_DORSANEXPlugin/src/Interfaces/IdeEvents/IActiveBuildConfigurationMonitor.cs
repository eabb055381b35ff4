/*
 * Provides the active build configuration through a data provider, so consumers can read its
 * current value.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Util;

namespace DORSANEX.Plugin.Interfaces.IdeEvents
{
  public interface IActiveBuildConfigurationMonitor
  {
    IDataProvider<BuildConfigurationInfo> ActiveBuildConfiguration { get; }
  }
}
