// Stand-in for the IDE platform's WPF action bars (JetBrains.UI.Extensions: a tool bar of an action group for a WPF
// view). Plain: the bar's WinForms control, hosted in WPF.
using System.Windows;
using System.Windows.Forms.Integration;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Lifetimes;

namespace JetBrains.UI.Extensions
{
  public static class ActionBarAvalonEx
  {
    public static UIElement CreateActionBarForAvalonControl(this IActionBarManager manager, Lifetime lifetime, string actionGroupId, EitherControl owner)
    {
      var bar = manager.CreateActionBar(lifetime, new ActionGroupDef(actionGroupId), true, () => new IDataRule[0]);
      return new WindowsFormsHost { Child = bar.Control.Control };
    }
  }
}
