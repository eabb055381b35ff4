// Stand-in for the IDE platform's controls (JetBrains.UI.Controls.TableLayoutPanelColored): a table layout panel filled
// with a colour.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;

namespace JetBrains.UI.Controls
{
  public class TableLayoutPanelColored : TableLayoutPanel
  {
    public TableLayoutPanelColored(Color fillColor, IUIApplication environment)
    {
      FillColor = fillColor;
    }

    public Color FillColor
    {
      get => BackColor;
      set => BackColor = value;
    }
  }
}
