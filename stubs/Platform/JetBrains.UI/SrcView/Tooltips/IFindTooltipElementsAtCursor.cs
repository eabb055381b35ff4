// Stand-in for the IDE platform's tooltips (JetBrains.UI.SrcView.Tooltips.IFindTooltipElementsAtCursor): finds the
// element under the mouse that has a tooltip.
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Lifetimes;

namespace JetBrains.UI.SrcView.Tooltips
{
  public interface IFindTooltipElementsAtCursor
  {
    ITooltipElement TryFindElementUnderCursor(Lifetime lifetime, WindowsMessageEventArgs args);
  }
}
