// Stand-in for the IDE platform's actions (JetBrains.Application.UI.ActionsRevised.Loader.IActionGroupDef): the
// definition of a group of actions (a tool bar or a menu).
using JetBrains.Application.UI.Actions.ActionManager;

namespace JetBrains.Application.UI.ActionsRevised.Loader
{
  public interface IActionGroupDef : JetBrains.Application.UI.Actions.ActionManager.IActionDefWithId
  {
  }
}
