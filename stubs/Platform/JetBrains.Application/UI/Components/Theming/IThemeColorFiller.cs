// Stand-in for the IDE platform's theming (JetBrains.Application.UI.Components.Theming.IThemeColorFiller): adds colours
// to a colour theme. A plain marker.
namespace JetBrains.Application.UI.Components.Theming
{
  public interface IThemeColorFiller
  {
  }
}
