// Stand-in for the IDE platform's tooltips (JetBrains.UI.SrcView.Tooltips.ITooltipElement): an element under the mouse
// with its tooltip.
using JetBrains.Application.UI.Tooltips;

namespace JetBrains.UI.SrcView.Tooltips
{
  public interface ITooltipElement
  {
    ITooltipInfo Info { get; }
  }
}
