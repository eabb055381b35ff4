/*
 * Hosts a WPF element inside a WinForms panel through an EitherControl that fills the panel. The
 * preferred size is the base panel's preferred size plus the WPF element's rendered size,
 * converted to WinForms units at the current screen DPI. A component container is created during
 * construction and disposed when the panel is disposed with disposing set to true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.BulbMenu.Styling;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util.Interop;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class SizedControl : SafePanel
  {
    private readonly UIElement myWpfControl;
    private EitherControl myHostControl;
    private IContainer components;

    public SizedControl(UIElement wpfControl)
      : base(Shell.Instance.GetComponent<IUIApplication>())
    {
      myWpfControl = wpfControl;
      // The host is docked to fill before it is added, so the WPF content always tracks the
      // panel's bounds.
      myHostControl = new EitherControl(wpfControl);
      myHostControl.Control.Dock = DockStyle.Fill;
      InitializeComponent();
      Dock = DockStyle.Fill;
      Controls.Add(myHostControl);
    }

    public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
    {
      var rect = myWpfControl.RenderSize;
      // RenderSize stays zero until WPF has laid out the element, so before that the result equals
      // the base preferred size.
      return base.GetPreferredSize(proposedSize) + rect.ToWinFormsSize(DpiResolution.CurrentScreenDpi);
    }

    protected override void Dispose(bool disposing)
    {
      // Only the container made in InitializeComponent is released here; the base class then
      // disposes the child controls.
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      components = new Container();
      Text = "SizedControl";
    }
  }
}
