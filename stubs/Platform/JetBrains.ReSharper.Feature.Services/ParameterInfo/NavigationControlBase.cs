// Stand-in for the IDE's parameter info (JetBrains.ReSharper.Feature.Services.ParameterInfo.NavigationControlBase):
// the header control of the parameter info popup with the buttons to the previous and next signature; its subclass
// places them (UpdateControls) and tells its size.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionsRevised.Shortcuts;
using JetBrains.Application.UI.Components;

namespace JetBrains.ReSharper.Feature.Services.ParameterInfo
{
  public abstract class NavigationControlBase : Control
  {
    protected static readonly Size ourButtonSize = new Size(10, 10);
    protected readonly Button myUpButton = new Button();
    protected readonly Button myDownButton = new Button();
    protected int myAlignmentHeight = 16;

    protected NavigationControlBase(IActionManager actionManager, IActionShortcuts shortcutManager, IUIApplication uiApplication)
    {
      Controls.Add(myUpButton);
      Controls.Add(myDownButton);
    }

    protected abstract void UpdateControls();

    public abstract Size GetPreferredSize(bool isFirst, bool isLast);

    /// <summary>The size the control wants: its preferred size as the only header.</summary>
    protected Size CalculateDesiredSize() => GetPreferredSize(true, true);

    protected override void OnLayout(LayoutEventArgs levent)
    {
      base.OnLayout(levent);
      UpdateControls();
    }
  }
}
