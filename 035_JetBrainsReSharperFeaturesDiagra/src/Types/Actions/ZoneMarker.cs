/*
 * Places this namespace's components in the interactive UI zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Features.Diagramming.Types.Actions
{
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class ZoneMarker
  {
  }
}
