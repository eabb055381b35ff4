// Stand-in for the IDE platform's action manager (JetBrains.Application.UI.Actions.ActionManager): the registered
// actions by id, and the data contexts actions run in — made from the rules of a control plus the rules registered
// for the whole shell (one key's rule deriving its data from another key's); an action the host registered for an id
// runs what it was given.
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

    /// <summary>The action of the id; throws when there is none.</summary>
    public IActionDefWithId GetActionDefById(string actionId) =>
      TryGetActionDefById(actionId) ?? throw new InvalidOperationException("There is no action '" + actionId + "'");

    /// <summary>Null when no action has the id.</summary>
    public IActionDefWithId TryGetActionDefById(string id) => myDefs.TryGetValue(id, out var def) ? def : null;
  }

  public class DataContexts
  {
    private readonly List<IDataRule> myRules = new List<IDataRule>();
    private readonly Func<Type, object> myComponents;

    public DataContexts(Func<Type, object> components)
    {
      myComponents = components ?? (type => null);
    }

    /// <summary>The rule applies to every context made while the lifetime lives.</summary>
    public void RegisterDataRule<T>(Lifetime lifetime, string name, DataConstant<T> constant, Func<IDataContext, T> evaluate) where T : class
    {
      var rule = new DataRule<T>(name, constant, evaluate);
      lock (myRules) myRules.Add(rule);
      lifetime.OnTermination(() => { lock (myRules) myRules.Remove(rule); });
    }

    /// <summary>A context whose data comes from the given rules first, then from the registered ones.</summary>
    public IDataContext CreateWithDataRules(Lifetime lifetime, IEnumerable<IDataRule> rules)
    {
      List<IDataRule> all;
      lock (myRules) all = rules.Concat(myRules).ToList();
      return new RulesContext(all, myComponents);
    }

    private sealed class RulesContext : IDataRulesContext
    {
      private readonly List<IDataRule> myRules;
      private readonly Func<Type, object> myComponents;
      private readonly HashSet<object> myEvaluating = new HashSet<object>();

      public RulesContext(List<IDataRule> rules, Func<Type, object> components)
      {
        myRules = rules;
        myComponents = components;
      }

      public T GetData<T>(DataConstant<T> key) where T : class => (T) GetDataByConstant(key);

      /// <summary>The first rule of the key that gives data; a rule is not asked again while it is being evaluated.</summary>
      public object GetDataByConstant(object constant)
      {
        if (!myEvaluating.Add(constant)) return null;
        try
        {
          foreach (var rule in myRules)
            if (Equals(rule.DataConstant, constant))
            {
              var data = rule.Evaluate(this);
              if (data != null) return data;
            }
          return null;
        }
        finally
        {
          myEvaluating.Remove(constant);
        }
      }

      public T TryGetComponent<T>() where T : class => myComponents(typeof(T)) as T;
    }
  }

  public static class ActionManagerComponentsEx
  {
    /// <summary>The container's action manager.</summary>
    public static IActionManager ActionManager(this JetBrains.Application.Components.IComponentContainer components) =>
      components.GetComponent<IActionManager>();
  }
}
