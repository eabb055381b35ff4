using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Resources.Shell;

namespace DORSANEX.Plugin.Actions
{
  /// <summary>
  /// The actions load only when both the DORSANEX zone and the PSI features zone are active.
  /// </summary>
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDorsanexZone>,
    IRequire<PsiFeaturesImplZone>
  {
  }
}
