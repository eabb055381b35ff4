// Stand-in for the IDE platform's UI data constants (JetBrains.Application.UI.DataContext.UIDataConstants): the keys of
// UI data in a data context.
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
