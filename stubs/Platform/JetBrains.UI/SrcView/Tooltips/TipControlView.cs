// Stand-in for the IDE platform's tooltips (JetBrains.UI.SrcView.Tooltips.TipControlView): the view of a tip popup
// around a windowless control, closed after its timeout. Plain: a data object.
using System;
using System.Windows.Forms;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Controls;

namespace JetBrains.UI.SrcView.Tooltips
{
  public class TipControlView
  {
    public TipControlView(IWindowlessControl control, ITheming theming, IWin32Window owner)
    {
      Control = control;
      Owner = owner;
    }

    public IWindowlessControl Control { get; }
    public IWin32Window Owner { get; }
    public TimeSpan Timeout { get; set; }
  }
}
