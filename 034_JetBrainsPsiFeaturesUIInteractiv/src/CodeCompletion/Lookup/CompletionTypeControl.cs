/*
 * A WinForms control that lists the invoked completion types as a row of rich-text labels and
 * shows an explanatory tooltip while the mouse is over it. ShowCompletionType replaces the labels
 * and stores the type list. Mouse move or hover on the control, the panel or any label calls
 * ShowTooltip, which opens a tooltip at the control's top-right corner unless one is already open.
 * Leaving the panel or a label queues a hide 200 ms later, and that hide is skipped if a show
 * request arrives in the meantime. Leaving the control itself hides at once, and the tooltip is
 * also hidden when the lifetime ends.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Icons;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.CodeCompletion;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI;
using JetBrains.UI.Controls;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup
{
  public class CompletionTypeControl : Control
  {
    private readonly IActionManager myActionManager;
    private readonly ITooltipManager myTooltipManager;
    private readonly FlowLayoutPanel myPanel;
    private readonly Lifetime myLifetime;
    private readonly IThreading myThreading;
    /// <summary>
    /// Set by ShowCompletionType. While it is null, no tooltip text is built and no tooltip opens.
    /// </summary>
    private CodeCompletionType[] myCompletionTypes;
    /// <summary>
    /// Shared between ShowTooltip and the delayed hide. Any show request sets it to true and each
    /// queued hide sets it to false, and the queued hide runs only if it is still false when the
    /// delay ends.
    /// </summary>
    private bool myCancelHideTooltip;
    /// <summary>
    /// Non-null while a tooltip is open. ShowTooltip does nothing while it is set, and HideTooltip
    /// clears it.
    /// </summary>
    private IPopupWindow myCurrentTooltip;

    public CompletionTypeControl(Lifetime lifetime, IActionManager actionManager, ITooltipManager tooltipManager,
      IThreading threading)
    {
      myLifetime = lifetime;
      myActionManager = actionManager;
      myTooltipManager = tooltipManager;
      myThreading = threading;

      myCancelHideTooltip = false;

      myPanel = new FlowLayoutPanel {Dock = DockStyle.Fill};
      // The panel fills the control and covers its client area, so the panel's own mouse events
      // must trigger the tooltip too.
      myPanel.MouseMove += (sender, args) => ShowTooltip();
      myPanel.MouseHover += (sender, args) => ShowTooltip();
      myPanel.MouseLeave += (sender, args) => QueueHideTooltip();

      // Hides any open tooltip when the control's lifetime ends.
      lifetime.AddAction(HideTooltip);

      Controls.Add(myPanel);
    }

    public void ShowCompletionType(RichTextBlock[] completionType, CodeCompletionType[] completionTypes)
    {
      myCompletionTypes = completionTypes;

      // The old labels are dropped. Each new label gets the same mouse handlers, because the
      // labels cover the panel.
      myPanel.Controls.Clear();

      var uiApplication = Shell.Instance.GetComponent<IUIApplication>();
      foreach (var text in completionType)
      {
        var label = new RichTextLabel(text, uiApplication);
        label.MouseMove += (sender, args) => ShowTooltip();
        label.MouseHover += (sender, args) => ShowTooltip();
        label.MouseLeave += (sender, args) => QueueHideTooltip();
        myPanel.Controls.Add(label);
      }
    }

    protected override void OnMouseHover(EventArgs e)
    {
      ShowTooltip();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      ShowTooltip();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      // Leaving the outer control hides the tooltip at once, unlike the panel and labels, which
      // queue the hide.
      HideTooltip();
    }

    private void ShowTooltip()
    {
      // Set before the early return, so a hide queued on leaving one label is cancelled when the
      // mouse moves onto another label.
      myCancelHideTooltip = true;
      if (myCurrentTooltip != null)
        return;

      DataFlow.Lifetimes.Define(myLifetime, "TooltipAtCompletionType", (definition, lifetime) =>
      {
        var context = new CompletionTypePopupWindowContext(this, lifetime, myActionManager);
        var text = BuildTooltipText();
        // If there are no types, nothing is shown and myCurrentTooltip stays null, so the next
        // mouse event tries again.
        if (text != null)
          myCurrentTooltip = myTooltipManager.Show(definition, text, context);
      });
    }

    [CanBeNull]
    private string BuildTooltipText()
    {
      if (myCompletionTypes == null) return null;
      var sb = new StringBuilder();

      sb.Append("You've pressed ");

      // Example: for [Basic, Basic, Smart] the counts are 2, 0 and 1. This gives "You've pressed
      // Basic completion 2 times and Smart completion." followed by the shortcut hint on a new
      // line.
      var basicCount = myCompletionTypes.Count(t => t == CodeCompletionType.BasicCompletion);
      var importCount = myCompletionTypes.Count(t => t == CodeCompletionType.ImportCompletion);
      var smartCount = myCompletionTypes.Count(t => t == CodeCompletionType.SmartCompletion);

      if (basicCount > 0)
      {
        sb.Append("Basic completion");
        if (basicCount > 1)
          sb.Append(string.Format(" {0} times", basicCount));
        // The separator is ", " when both later kinds follow, " and " when only one follows, and
        // nothing otherwise. With all three kinds present, the result reads "Basic completion,
        // Import completion and Smart completion."
        if (importCount > 0 && smartCount > 0)
          sb.Append(", ");
        else if (importCount > 0 || smartCount > 0)
          sb.Append(" and ");
      }

      if (importCount > 0)
      {
        sb.Append("Import completion");
        if (importCount > 1)
          sb.Append(string.Format(" {0} times", importCount));
        if (smartCount > 0)
          sb.Append(" and ");
      }

      if (smartCount > 0)
      {
        sb.Append("Smart completion");
        if (smartCount > 1)
          sb.Append(string.Format(" {0} times", smartCount));
      }

      sb.Append(".");
      sb.AppendLine();
      sb.Append("Press a code completion shortcut to see more items.");
      return sb.ToString();
    }

    private void QueueHideTooltip()
    {
      myCancelHideTooltip = false;
      // After 200 ms the hide runs only if no show request has set the flag again. The queued
      // action is tied to the control's lifetime.
      myThreading.QueueAt(myLifetime, "HideTooltip", TimeSpan.FromMilliseconds(200), () =>
      {
        if (myCancelHideTooltip)
          return;
        HideTooltip();
      });
    }

    private void HideTooltip()
    {
      if (myCurrentTooltip == null)
        return;
      myCurrentTooltip.HideWindow();
      // Cleared so that the next ShowTooltip opens a fresh tooltip.
      myCurrentTooltip = null;
    }

    /// <summary>
    /// A popup context that anchors the tooltip at the owning control's top-right corner.
    /// </summary>
    private class CompletionTypePopupWindowContext : PopupWindowContext
    {
      private readonly CompletionTypeControl myCompletionTypePanel;

      public CompletionTypePopupWindowContext(
        CompletionTypeControl completionTypePanel, [NotNull] Lifetime lifetime, [CanBeNull] IActionManager actionManager)
        : base(lifetime, actionManager)
      {
        myCompletionTypePanel = completionTypePanel;
      }

      public override IPopupLayouter CreateLayouter(Lifetime lifetime)
      {
        // The corner is converted to screen coordinates each time a layouter is created, so it
        // follows the control's current position.
        var point = myCompletionTypePanel.PointToScreen(new Point(myCompletionTypePanel.ClientRectangle.Right,
          myCompletionTypePanel.ClientRectangle.Top));

        var rect = new StaticAnchoringRect(lifetime, new System.Windows.Point(point.X, point.Y));
        // Docks the tooltip below the anchor point, or above it.
        return new DockingLayouter(lifetime, rect, Anchoring2D.AnchorBottomOrTop);
      }
    }
  }
}
