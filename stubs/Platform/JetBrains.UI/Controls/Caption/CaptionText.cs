// Stand-in for the IDE platform's controls (JetBrains.UI.Controls.Caption.CaptionText): a text drawn in a rectangle of
// its owner control, which measures its desired size and tells when it changes.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JetBrains.UI.Controls.Caption
{
  public class CaptionText
  {
    private readonly Control myOwner;
    private string myText;

    public CaptionText(string text, Control owner, bool singleLine)
    {
      myOwner = owner;
      myText = text ?? "";
    }

    public event EventHandler DesiredSizeChanged;

    public string Text
    {
      get => myText;
      set
      {
        if (myText == value) return;
        myText = value ?? "";
        DesiredSizeChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public Rectangle Rectangle { get; set; }
    public Color ForeColor { get; set; } = SystemColors.ControlText;

    public Size DesiredSize => TextRenderer.MeasureText(myText, myOwner.Font);

    public void Draw(Graphics graphics) =>
      TextRenderer.DrawText(graphics, myText, myOwner.Font, Rectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
  }
}
