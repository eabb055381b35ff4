// Stand-in for the IDE platform's theming (a colour of the current theme, as a live colour property holds it). Plain:
// a data object.
using System.Drawing;

namespace JetBrains.Application.UI.Components.Theming
{
  public class ThemedColor
  {
    public ThemedColor(Color gdiColor)
    {
      GDIColor = gdiColor;
    }

    public Color GDIColor { get; }

    public override string ToString() => GDIColor.ToString();
  }
}
