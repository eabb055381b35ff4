// Stand-in for the IDE platform's tooltips (a tooltip window shown by JetBrains.Application.UI.Tooltips.ITooltipManager).
// Plain: it holds its text and context; nothing is drawn.
using JetBrains.Application.UI.PopupLayout;

namespace JetBrains.Application.UI.Tooltips
{
  public class TooltipWindow : IPopupWindow
  {
    public TooltipWindow(string text, PopupWindowContext context)
    {
      Text = text;
      Context = context;
    }

    public string Text { get; }
    public PopupWindowContext Context { get; }
    public bool IsVisible { get; private set; }

    public void ShowWindow() => IsVisible = true;

    public void HideWindow() => IsVisible = false;

    public override string ToString() => Text;
  }
}
