// Stand-in for the IDE platform's tooltips (JetBrains.Application.UI.Tooltips): a control that offers tooltips by
// point, what it offers, and the manager that shows them. Plain: nothing is shown here.
using System.Drawing;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Tooltips
{
  public interface ITooltipInfo
  {
    Rectangle Bounds { get; }
    IPopupLayouter Layouter { get; set; }
  }

  public interface ITooltipProvider
  {
    ITooltipInfo GetTooltip(Lifetime lifetime, Point point);
  }

  public interface ITooltipManager
  {
    /// <summary>The room between a tooltip's border and its content.</summary>
    Size ContentMargin { get; }
  }

  public class TooltipManager : ITooltipManager
  {
    public Size ContentMargin { get; set; } = new Size(3, 3);
  }
}
