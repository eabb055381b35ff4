// Stand-in for the IDE platform's text controls (JetBrains.TextControl.ITextControlPopupWindowContextFactory): makes
// the contexts of popups shown over an editor.
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;

namespace JetBrains.TextControl
{
  public interface ITextControlPopupWindowContextFactory
  {
    PopupWindowContext CreatePopupWindowContext(Lifetime lifetime);
  }
}
