// Stand-in for the IDE platform's UI data keys (JetBrains.Application.UI.DataContext.UIDataConstants): the source of
// the popup context an action shows its popups in.
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.PopupLayout;

namespace JetBrains.Application.UI.DataContext
{
  public static class UIDataConstants
  {
    public static readonly DataConstant<PopupWindowContextSource> PopupWindowContextSource =
      new DataConstant<PopupWindowContextSource>("PopupWindowContextSource");
  }
}
