// Stand-in for the IDE platform's strip controls (JetBrains.UI.Controls.StripEx.CheckButton): a flat button that
// stays pressed while checked, with an image, a tooltip and a colour table to paint with.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JetBrains.UI.Controls.StripEx
{
  public class CheckButton : Control
  {
    private readonly ToolTip myToolTip = new ToolTip();
    private bool myChecked;
    private Image myImage;
    private string myToolTipText;

    public event EventHandler CheckedChanged;

    public bool Checked
    {
      get => myChecked;
      set
      {
        if (myChecked == value) return;
        myChecked = value;
        Invalidate();
        CheckedChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public Image Image
    {
      get => myImage;
      set { myImage = value; Invalidate(); }
    }

    public string ToolTipText
    {
      get => myToolTipText;
      set { myToolTipText = value; myToolTip.SetToolTip(this, value); }
    }

    public ProfessionalColorTable ColorTable { get; set; } = new ProfessionalColorTable();

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      Checked = !Checked;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
      if (myChecked)
      {
        using (var brush = new SolidBrush(ColorTable.ButtonCheckedGradientMiddle)) e.Graphics.FillRectangle(brush, bounds);
        using (var pen = new Pen(ColorTable.ButtonSelectedBorder)) e.Graphics.DrawRectangle(pen, bounds);
      }
      if (myImage != null)
        e.Graphics.DrawImage(myImage, (Width - myImage.Width) / 2, (Height - myImage.Height) / 2, myImage.Width, myImage.Height);
    }
  }
}
