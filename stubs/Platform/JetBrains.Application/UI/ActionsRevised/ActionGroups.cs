// Stand-in for the IDE platform's action system (JetBrains.Application.UI.ActionsRevised.Menu action groups and
// separators, JetBrains.Application.UI.ActionsRevised.Loader.IActionDefs): a group lists its actions as the
// parameters of its constructor; an action is known by its id. Plain: an action's id is its class's name.

namespace JetBrains.Application.UI.ActionsRevised.Menu
{
  public interface IAction
  {
  }

  /// <summary>A line between the actions of a group.</summary>
  public sealed class Separator
  {
  }
}

namespace JetBrains.Application.UI.ActionsRevised.Loader
{
  public interface IActionDefs
  {
    string GetActionId<TAction>();
  }

  public class ActionDefs : IActionDefs
  {
    public string GetActionId<TAction>() => typeof(TAction).Name;
  }
}
