// Stand-in for the IDE platform's zones (JetBrains.Application.BuildScript.Application.Zones.IActivate): a zone
// activator switches the zone on while its ActivatorEnabled answers true.
namespace JetBrains.Application.BuildScript.Application.Zones
{
  public interface IActivate<TZone> where TZone : IZone
  {
    bool ActivatorEnabled();
  }
}
