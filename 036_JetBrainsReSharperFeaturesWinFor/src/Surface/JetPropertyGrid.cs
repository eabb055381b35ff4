/*
 * Extends the property grid so that a click on a property's drop-down or dialog button opens its
 * editor at once. The code reaches private fields of the base grid (gridView, btnDropDown,
 * btnDialog, dropDownHolder, flags) by name through reflection. A left button-down, reported
 * through WM_PARENTNOTIFY, hooks enter and leave handlers on those buttons to track whether the
 * pointer is over one. If it is and no drop-down is showing, the code posts an activation and an
 * F4 key-down. SetSelectedObject keeps the grid and the designer's selection service in step in
 * whichever direction is current.
 */
#region

using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using JetBrains.Interop.WinApi;
using JetBrains.Reflection;

#endregion

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface
{
  public class JetPropertyGrid : PropertyGrid
  {
    const int WA_ACTIVE = 2;
    const uint GRIDFLAG_SETTING_SELECTION = 16;

    /// <summary>
    /// True while the pointer is over a visible drop-down or dialog button, false once it leaves.
    /// </summary>
    bool myShouldShowDropDown;

    protected override void WndProc(ref Message m)
    {
      // A left button-down in a child window arrives here as WM_PARENTNOTIFY, with WM_LBUTTONDOWN
      // in WParam.
      if (m.Msg == (int)WindowsMessages.WM_PARENTNOTIFY)
      {
        if ((int)m.WParam == (int)WindowsMessages.WM_LBUTTONDOWN)
        {
          PrepareCorrectDropDownBehavior();

          var gridView = (Control)this.GetDynamicField("gridView");
          if (myShouldShowDropDown)
            ShowDropdownIfNeeded(gridView);
        }
      }

      // The base handler always runs afterwards, so normal grid processing is kept.
      base.WndProc(ref m);
    }

    void PrepareCorrectDropDownBehavior()
    {
      var gridView = (Control)this.GetDynamicField("gridView");
      var dropDownButton = (Button)gridView.GetDynamicField("btnDropDown");
      if (dropDownButton != null && dropDownButton.Visible)
      {
        dropDownButton.MouseEnter += (sender, args) => myShouldShowDropDown = true;
        dropDownButton.MouseLeave += (sender, args) => myShouldShowDropDown = false;
      }

      var dialogButton = (Button)gridView.GetDynamicField("btnDialog");
      if (dialogButton != null && dialogButton.Visible)
      {
        dialogButton.MouseEnter += (sender, args) => myShouldShowDropDown = true;
        dialogButton.MouseLeave += (sender, args) => myShouldShowDropDown = false;
      }
    }

    void ShowDropdownIfNeeded(Control target)
    {
      var dropDownHolder = target.GetDynamicField<Form>("dropDownHolder");
      // If the drop-down holder form is already visible, nothing is posted.
      if (dropDownHolder != null && dropDownHolder.Visible)
        return;

      // The messages are posted, not sent, so they are handled after the current click. The
      // activation goes to the third ancestor, so the grid must sit at least three parent levels
      // deep.
      User32Dll.Helpers.PostMessage(Parent.Parent.Parent.Handle, WindowsMessages.WM_ACTIVATE, new IntPtr(WA_ACTIVE), IntPtr.Zero);
      User32Dll.Helpers.PostMessage(target.Handle, WindowsMessages.WM_KEYDOWN, DesignerNativeCalls.VK_F4, IntPtr.Zero);
    }

    public void ShowEvents(bool show)
    {
      ShowEventsButton(show);
    }

    /// <summary>
    /// When the grid is not setting the selection itself, it shows the service's primary selection.
    /// Otherwise the grid's current object is pushed into the service.
    /// </summary>
    public void SetSelectedObject(ISelectionService service)
    {
      if (!IsSelectionChangeAvailable())
      {
        SelectedObject = service.PrimarySelection;
        return;
      }

      service.SetSelectedComponents(new[] { SelectedObject });
    }

    bool IsSelectionChangeAvailable()
    {
      var gridView = (Control)this.GetDynamicField("gridView");
      // Mono's grid has no such view, and never sets the selection itself.
      if (gridView == null)
        return false;
      // The field is read through ToString and parsed, so any unsigned integer type stored there
      // works, and the result is masked with GRIDFLAG_SETTING_SELECTION.
      var flags = (uint.Parse(gridView.GetDynamicField("flags").ToString()) & GRIDFLAG_SETTING_SELECTION);

      return flags > 0;
    }
  }
}
