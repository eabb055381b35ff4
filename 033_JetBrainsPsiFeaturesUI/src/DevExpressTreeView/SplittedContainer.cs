/*
 * A split container whose panels are SplittedPanel instances and which raises splitter moves as an
 * ordinary event. SplittedPainter reads ThemedIconManager, and while it is null no panel caption
 * is drawn.
 */
using System;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using JetBrains.Application.Icons;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class SplittedContainer : SplitContainerControl
  {
    [CanBeNull]
    public readonly IThemedIconManager ThemedIconManager;
    private EventHandler mySplitterPositionChanged;

    public event EventHandler SplitterPositionChanged
    {
      add { mySplitterPositionChanged += value; }
      remove { mySplitterPositionChanged -= value; }
    }
    public SplittedContainer(IThemedIconManager themedIconManager)
    {
      ThemedIconManager = themedIconManager;
    }

    protected override void OnSplitterPositionChanged()
    {
      base.OnSplitterPositionChanged();
      // The delegate is copied to a local, so an unsubscribe between the null check and the call
      // can't leave it null.
      var del = mySplitterPositionChanged;
      if(del != null) del(this, EventArgs.Empty);
    }

    protected override SplitGroupPanel CreatePanel()
    {
      return new SplittedPanel(this);
    }
  }
}
