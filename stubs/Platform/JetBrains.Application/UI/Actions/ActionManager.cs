// Stand-in for the IDE platform's action manager (JetBrains.Application.UI.Actions.ActionManager.IActionManager):
// the registry of actions by id. Plain: an action is what the host registered for the id; executing it runs that.
using System;
using System.Collections.Generic;
using JetBrains.Application.Components;

namespace JetBrains.Application.UI.Actions.ActionManager
{
  public interface IActionManager
  {
    ActionDefs Defs { get; }
  }

  /// <summary>The actions by id.</summary>
  public class ActionDefs
  {
    private readonly Dictionary<string, ActionDef> myDefs = new Dictionary<string, ActionDef>();

    public ActionDef Register(string actionId, Action<IActionManager> execute)
    {
      var def = new ActionDef(actionId, execute);
      myDefs[actionId] = def;
      return def;
    }

    /// <summary>The action of the id; throws when there is none.</summary>
    public ActionDef GetActionDefById(string actionId) =>
      myDefs.TryGetValue(actionId, out var def) ? def : throw new InvalidOperationException("There is no action '" + actionId + "'");
  }

  public class ActionDef
  {
    private readonly Action<IActionManager> myExecute;

    public ActionDef(string actionId, Action<IActionManager> execute)
    {
      ActionId = actionId;
      myExecute = execute;
    }

    public string ActionId { get; }

    /// <summary>Runs the action in the current context.</summary>
    public void EvaluateAndExecute(IActionManager actionManager) => myExecute?.Invoke(actionManager);
  }

  public class ActionManager : IActionManager
  {
    public ActionDefs Defs { get; } = new ActionDefs();
  }

  public static class ActionManagerComponentsEx
  {
    /// <summary>The container's action manager.</summary>
    public static IActionManager ActionManager(this IComponentContainer components) => components.GetComponent<IActionManager>();
  }
}
