using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.UnitTesting.ControlKindProviders
{
  /// <summary>
  /// The zone of the control kind providers; a product activates it to have them created.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCommonControlKindProvidersZone : IZone
  {
  }
}
