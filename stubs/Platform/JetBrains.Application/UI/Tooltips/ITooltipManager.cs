// Stand-in for the IDE platform's tooltips (JetBrains.Application.UI.Tooltips): a control that offers tooltips by
// point, what it offers, and the manager that shows them. Plain: nothing is shown here; the manager keeps the tooltips
// it was asked to show while their lifetimes live.
using System;
using System.Collections.Generic;
using System.Drawing;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;
using JetBrains.UI.RichText;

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

    /// <summary>Shows the text in a tooltip over the context for the definition's lifetime (or until the timeout).</summary>
    IPopupWindow Show(LifetimeDefinition definition, RichTextBlock text, PopupWindowContext context, TimeSpan? timeout = null);

    IPopupWindow Show(LifetimeDefinition definition, string text, PopupWindowContext context);
  }

  public class TooltipManager : ITooltipManager
  {
    public Size ContentMargin { get; set; } = new Size(3, 3);

    /// <summary>The tooltips shown and not yet ended.</summary>
    public List<TooltipWindow> Shown { get; } = new List<TooltipWindow>();

    public IPopupWindow Show(LifetimeDefinition definition, RichTextBlock text, PopupWindowContext context, TimeSpan? timeout = null)
    {
      var window = new TooltipWindow(text.Text, context);
      Shown.Add(window);
      window.ShowWindow();
      definition.Lifetime.OnTermination(() =>
      {
        window.HideWindow();
        Shown.Remove(window);
      });
      return window;
    }

    public IPopupWindow Show(LifetimeDefinition definition, string text, PopupWindowContext context) =>
      Show(definition, new RichTextBlock(new RichText(text)), context);
  }
}
