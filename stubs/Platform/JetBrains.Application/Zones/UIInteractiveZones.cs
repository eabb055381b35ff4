// Stand-in for the IDE platform's zones (JetBrains.Application.BuildScript.Application.Zones.IUIInteractiveZone,
// ISinceClr4Zone): the interactive UI and the CLR 4 runtime. Plain markers.
namespace JetBrains.Application.BuildScript.Application.Zones
{
  public interface IUIInteractiveZone : IZone
  {
  }

  public interface ISinceClr4Zone : IZone
  {
  }
}
