// Stand-in for the IDE platform's editors (JetBrains.TextControl.Layout.TextControlAnchoringRect): the rectangle of an
// editor's caret, which popups are anchored to. Plain: the caret's position as the editor's coordinates give it.
using System.Windows;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;

namespace JetBrains.TextControl.Layout
{
  public static class TextControlAnchoringRect
  {
    public static IAnchoringRect CreateFromCaretStatic(Lifetime lifetime, ITextControl textControl, IShellLocks locks)
    {
      var caret = textControl.Coords.FromDocOffset(textControl.Caret.Offset()).ToScreen();
      return new StaticAnchoringRect(lifetime, new Rect(caret.X, caret.Y, caret.Width, caret.Height));
    }
  }
}
