// Stand-in for the IDE platform's actions (the definition of a group of actions by id,
// JetBrains.Application.UI.ActionsRevised.Loader). Plain: running a group does nothing.
using JetBrains.Application.UI.Actions.ActionManager;

namespace JetBrains.Application.UI.ActionsRevised.Loader
{
  public class ActionGroupDef : IActionGroupDef
  {
    public ActionGroupDef(string actionId)
    {
      ActionId = actionId;
    }

    public string ActionId { get; }

    public void Execute(IActionManager actionManager)
    {
    }
  }
}
