// Stand-in for the IDE platform's tooltips (JetBrains.UI.SrcView.Tooltips.WinFormsTooltipElement): an element of a
// WinForms window under the mouse, with its tooltip. Plain: a data object.
using System;
using System.Drawing;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Lifetimes;

namespace JetBrains.UI.SrcView.Tooltips
{
  public class WinFormsTooltipElement : ITooltipElement
  {
    public WinFormsTooltipElement(Lifetime lifetime, IntPtr hwnd, Point location, ITooltipInfo info, object owner)
    {
      Hwnd = hwnd;
      Location = location;
      Info = info;
    }

    public IntPtr Hwnd { get; }
    public Point Location { get; }
    public ITooltipInfo Info { get; }
  }
}
