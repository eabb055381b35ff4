// Stand-in for the IDE's completion picker
// (JetBrains.ReSharper.Feature.Services.UI.CompletionPicker.CompletionPickerEditComponents): the services a completing
// edit box uses. Plain: it keeps them.
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.UI.PopupLayout;

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  public class CompletionPickerEditComponents
  {
    public CompletionPickerEditComponents(IUIApplication environment, ITooltipManager tooltipManager, IWindowsHookManager windowsHookManager,
      MainWindowPopupWindowContext popupWindowContext, PopupWindowManager popupWindowManager)
    {
      Environment = environment;
    }

    public IUIApplication Environment { get; }
  }
}
