// Stand-in for the IDE platform's action system (JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu separators of action
// groups): a group lists its actions as the parameters of its constructor (the actions implement IAction,
// Loader/ActionDefs.cs). Plain.
namespace JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu
{
  /// <summary>A line between the actions of a group.</summary>
  public sealed class Separator : IAction
  {
  }
}
