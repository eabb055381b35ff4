// Stand-in for the IDE's navigation (JetBrains.ReSharper.Feature.Services.Navigation): opening a declared element in
// the editor. Plain: the elements navigated to are kept and reported (NavigationExtensions.Navigated); the editor is not
// driven.
using System.Collections.Generic;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.IDE;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Feature.Services.Navigation
{
  public static class DeclaredElementNavigationEx
  {
    public static IList<IDeclaredElement> NavigatedElements { get; } = new List<IDeclaredElement>();

    public static bool Navigate(this IDeclaredElement element, bool transferFocus, PopupWindowContextSource windowContext = null,
      object usage = null, TabOptions tabOptions = TabOptions.Default)
    {
      if (element != null) NavigatedElements.Add(element);
      return NavigationExtensions.NavigationExtensions.Report(element);
    }
  }
}
