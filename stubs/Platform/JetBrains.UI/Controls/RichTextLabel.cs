// Stand-in for the IDE platform's controls (JetBrains.UI.Controls.RichTextLabel): a WinForms label that shows a rich
// text block, line under line, aligned as the block's parameters say.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.UI.RichText;

namespace JetBrains.UI.Controls
{
  public class RichTextLabel : Control
  {
    private readonly IUIApplication myApplication;

    public RichTextLabel(IUIApplication application) : this(new RichTextBlock(), application)
    {
    }

    public RichTextLabel(RichTextBlock richTextBlock, IUIApplication application)
    {
      RichTextBlock = richTextBlock;
      myApplication = application;
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
    }

    public RichTextBlock RichTextBlock { get; }

    public override string Text
    {
      get => RichTextBlock.Text;
      set { }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      var flags = TextFormatFlags.WordBreak;
      switch (RichTextBlock.Parameters.Alignment)
      {
        case ContentAlignment.MiddleCenter: flags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter; break;
        case ContentAlignment.TopCenter: flags |= TextFormatFlags.HorizontalCenter; break;
      }
      TextRenderer.DrawText(e.Graphics, RichTextBlock.Text, Font, ClientRectangle, ForeColor, flags);
    }

    public override Size GetPreferredSize(Size proposedSize) => TextRenderer.MeasureText(RichTextBlock.Text, Font);
  }
}
