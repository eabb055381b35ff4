// Stand-in for the IDE platform's tooltips (JetBrains.UI.SrcView.Tooltips.TooltipInfo): a tooltip's text or painter,
// the rectangle it is for, and where it is laid out.
using System.Drawing;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;

namespace JetBrains.UI.SrcView.Tooltips
{
  public class TooltipInfo : ITooltipInfo
  {
    public TooltipInfo(string text, Rectangle bounds)
    {
      Text = text;
      Bounds = bounds;
    }

    public TooltipInfo(JetBrains.UI.RichText.RichText text, Rectangle bounds) : this(text?.Text, bounds)
    {
    }

    public TooltipInfo(IWindowlessControl painter, Rectangle bounds)
    {
      Painter = painter;
      Text = painter?.ToString();
      Bounds = bounds;
    }

    public string Text { get; }
    public IWindowlessControl Painter { get; }
    public Rectangle Bounds { get; }
    public IPopupLayouter Layouter { get; set; }
  }
}
