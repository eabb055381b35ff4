using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.SubsystemsManagement
{
  /// <summary>
  /// The subsystems of an opened snapshot and their lifetimes.
  /// </summary>
  [ZoneDefinition]
  public interface ISubsystemsManagementZone : IZone
  {
  }
}
