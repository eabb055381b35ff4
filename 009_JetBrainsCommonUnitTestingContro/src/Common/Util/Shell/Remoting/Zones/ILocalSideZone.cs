using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.Util.Shell.Remoting.Zones
{
  /// <summary>
  /// The side of a remote setup where the IDE and the profiled programs run.
  /// </summary>
  [ZoneDefinition]
  public interface ILocalSideZone : IZone
  {
  }
}
