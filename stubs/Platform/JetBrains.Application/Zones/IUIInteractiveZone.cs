// Stand-in for the IDE platform's zones (JetBrains.Application.BuildScript.Application.Zones.IUIInteractiveZone): the
// zone of an IDE with interactive UI. It stood in JetBrains.Platform.UIInteractive.Ide.TreeBrowser before part 034;
// its users import this namespace.
namespace JetBrains.Application.BuildScript.Application.Zones
{
  public interface IUIInteractiveZone : IZone
  {
  }
}
