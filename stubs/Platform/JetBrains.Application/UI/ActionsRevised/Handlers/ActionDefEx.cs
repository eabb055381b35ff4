// Stand-in for the IDE platform's action handlers (JetBrains.Application.UI.ActionsRevised.Handlers): running an
// action by its definition.
using JetBrains.Application.UI.Actions.ActionManager;

namespace JetBrains.Application.UI.ActionsRevised.Handlers
{
  public static class ActionDefEx
  {
    /// <summary>Runs the action; a missing action does nothing.</summary>
    public static void EvaluateAndExecute(this IActionDefWithId def, IActionManager actionManager) => def?.Execute(actionManager);
  }
}
