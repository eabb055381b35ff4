// Stand-in for the IDE platform's controls (JetBrains.UI.Controls.BorderedPanel): a panel filled with a colour and
// drawn with borders of the given widths.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;

namespace JetBrains.UI.Controls
{
  public class BorderedPanel : Panel
  {
    public BorderedPanel(IUIApplication environment)
    {
      SetStyle(ControlStyles.ResizeRedraw, true);
    }

    public Color FillColor
    {
      get => BackColor;
      set => BackColor = value;
    }

    public Color BorderColor { get; set; } = SystemColors.ControlDark;

    public Padding BorderWidth { get; set; }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      using (var brush = new SolidBrush(BorderColor))
      {
        var r = ClientRectangle;
        e.Graphics.FillRectangle(brush, 0, 0, r.Width, BorderWidth.Top);
        e.Graphics.FillRectangle(brush, 0, r.Height - BorderWidth.Bottom, r.Width, BorderWidth.Bottom);
        e.Graphics.FillRectangle(brush, 0, 0, BorderWidth.Left, r.Height);
        e.Graphics.FillRectangle(brush, r.Width - BorderWidth.Right, 0, BorderWidth.Right, r.Height);
      }
    }
  }
}
