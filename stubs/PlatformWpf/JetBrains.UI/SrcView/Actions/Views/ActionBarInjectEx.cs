// Stand-in for the IDE platform's action bars (JetBrains.UI.SrcView.Actions.Views.ActionBarInjectEx): puts a combo box
// or a label into a tool bar.
using System;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Lifetimes;

namespace JetBrains.UI.SrcView.Actions.Views
{
  public static class ActionBarInjectEx
  {
    public static ActionComboBox InjectComboBox(this IActionBar bar, int index)
    {
      var comboBox = new ActionComboBox();
      bar.InjectCustom(index, comboBox);
      return comboBox;
    }

    public static void InjectLabel(this IActionBar bar, int index, string text, Lifetime lifetime, Action onClick) =>
      bar.InjectLabel(index, text, lifetime, onClick);
  }
}
