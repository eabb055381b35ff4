// Stand-in for the IDE platform's action manager (JetBrains.Application.UI.Actions.ActionManager.IActionManager):
// the registry of actions by id. Interface only.
namespace JetBrains.Application.UI.Actions.ActionManager
{
  public interface IActionManager
  {
  }
}
