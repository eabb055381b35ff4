/*
 * Declares, through its zone marker, that this namespace needs the code editing, Rider model and
 * interactive UI zones.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Feature.Services;
using JetBrains.Rider.Model;

namespace JetBrains.ReSharper.Refactorings.UI
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<ICodeEditingZone>, IRequire<IRiderModelZone>, IRequire<IUIInteractiveZone>
  {
  }
}
