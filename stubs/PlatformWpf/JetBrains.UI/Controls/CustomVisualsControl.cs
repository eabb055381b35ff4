// Stand-in for the IDE platform's WPF controls (JetBrains.UI.Controls.CustomVisualsControl, RichTextPresenter): an
// element whose one visual child is a panel of its own, and an element that shows rich text.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JetBrains.UI.Controls
{
  public class CustomVisualsControl<TPanel> : FrameworkElement where TPanel : Panel, new()
  {
    public CustomVisualsControl()
    {
      Panel = new TPanel();
      AddVisualChild(Panel);
    }

    public TPanel Panel { get; }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index)
    {
      if (index != 0) throw new ArgumentOutOfRangeException(nameof(index));
      return Panel;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      Panel.Measure(availableSize);
      return Panel.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      Panel.Arrange(new Rect(finalSize));
      return finalSize;
    }
  }

  public class RichTextPresenter : TextBlock
  {
    public RichTextPresenter(RichText.RichText richText)
    {
      RichText = richText;
      Text = richText?.Text ?? "";
    }

    public RichText.RichText RichText { get; }
  }
}
