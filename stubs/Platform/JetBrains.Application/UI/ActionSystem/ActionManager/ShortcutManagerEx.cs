// Stand-in for the IDE platform's shortcuts (JetBrains.Application.UI.ActionSystem.ActionManager.ShortcutManagerEx):
// the text that tells how to run an action. Plain: its menu text, as no keys are bound here.
using System.Linq;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.Application.UI.ActionSystem.ActionManager
{
  public static class ShortcutManagerEx
  {
    public static string GetHowToExecuteText<TAction>(IActionManager actionManager)
    {
      var attribute = typeof(TAction).GetCustomAttributes(typeof(ActionAttribute), false).OfType<ActionAttribute>().FirstOrDefault();
      return "the " + (attribute?.Text ?? typeof(TAction).Name) + " action";
    }
  }
}
