// Stand-in for the IDE platform's popups (JetBrains.UI.PopupLayout.PopupFormController): a popup window holding its
// content, in its context. Plain: showing and hiding are recorded; it has no native window.
using System;
using JetBrains.Application.UI.PopupLayout;

namespace JetBrains.UI.PopupLayout
{
  public class PopupFormController : IPopupWindow
  {
    public PopupFormController(object content, PopupWindowContext context)
    {
      Content = content;
      Context = context;
    }

    public object Content { get; }
    public PopupWindowContext Context { get; }
    public IntPtr Handle => IntPtr.Zero;
    public bool IsVisible { get; private set; }

    public void ShowWindow() => IsVisible = true;

    public void HideWindow() => IsVisible = false;
  }
}
