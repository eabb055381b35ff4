/*
 * Activates the dotCover Rider plugin zone unconditionally, since ActivatorEnabled always returns
 * true.
 */
using JetBrains.Application.Environment;

namespace JetBrains.dotCover.RiderPlugin.Startup
{
  [ZoneActivator]
  // ReSharper disable once RedundantExtendsListEntry
  public class ZonesActivator : IActivate<IDotCoverRiderPluginZone>
  {
    public bool ActivatorEnabled()
    {
      return true;
    }
  }
}
