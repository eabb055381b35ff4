/*
 * Chooses an item container style for lists showing CallPresentation items. Checked items get
 * PresentationStyle, unchecked ones get FixStyle, and other items fall back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.ReSharper.Refactorings.Common;
using JetBrains.ReSharper.Refactorings.PushPullTool;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  internal class ViewSelector : StyleSelector
  {
    private Style myFixStyle;
    private Style myPresentationStyle;

    public Style PresentationStyle
    {
      get => myPresentationStyle;
      set => myPresentationStyle = value;
    }

    public Style FixStyle
    {
      get => myFixStyle;
      set => myFixStyle = value;
    }

    public override Style SelectStyle(object item, DependencyObject container)
    {
      var callPresentation = item as CallPresentation;
      if (callPresentation == null)
        return base.SelectStyle(item, container);

      // If the chosen style property was never set, null is returned, and the container keeps its
      // default style.
      return callPresentation.IsChecked ? myPresentationStyle : myFixStyle;
    }
  }
}
