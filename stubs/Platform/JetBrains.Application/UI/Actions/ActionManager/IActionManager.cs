// Stand-in for the IDE platform's action manager (JetBrains.Application.UI.Actions.ActionManager): the registered
// actions by id, and the data contexts actions run in — made from the rules of a control plus the rules registered
// for the whole shell (one key's rule deriving its data from another key's); an action the host registered for an id
// runs what it was given. DataContexts stands in JetBrains.Application.DataContext, where its callers name it.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Actions.ActionManager
{
  public interface IActionManager
  {
    DataContexts DataContexts { get; }
    ActionDefs Defs { get; }
  }

  public class ActionManager : IActionManager
  {
    public ActionManager(Func<Type, object> components = null)
    {
      DataContexts = new DataContexts(components);
    }

    public DataContexts DataContexts { get; }
    public ActionDefs Defs { get; } = new ActionDefs();
  }

  public interface IActionDefWithId
  {
    string ActionId { get; }
    void Execute(IActionManager actionManager);
  }

  public class ActionDef : IActionDefWithId
  {
    private readonly Action<IActionManager> myExecute;

    public ActionDef(string actionId, Action<IActionManager> execute)
    {
      ActionId = actionId;
      myExecute = execute;
    }

    public string ActionId { get; }
    public void Execute(IActionManager actionManager) => myExecute(actionManager);
  }

  public class ActionDefs
  {
    private readonly Dictionary<string, IActionDefWithId> myDefs = new Dictionary<string, IActionDefWithId>();

    public void Register(IActionDefWithId def) => myDefs[def.ActionId] = def;

    public ActionDef Register(string actionId, Action<IActionManager> execute)
    {
      var def = new ActionDef(actionId, execute);
      Register(def);
      return def;
    }

    /// <summary>The action with the id; an action group of that id when none is registered.</summary>
    public IActionDefWithId GetActionDefById(string id) => TryGetActionDefById(id) ?? new JetBrains.Application.UI.ActionsRevised.Loader.ActionGroupDef(id);

    /// <summary>Null when no action has the id.</summary>
    public IActionDefWithId TryGetActionDefById(string id) => myDefs.TryGetValue(id, out var def) ? def : null;
  }
}
