// Stand-in for the IDE platform's data contexts (JetBrains.Application.DataContext.DataContexts): the data contexts
// actions run in, made from the rules of a control plus the rules registered for the whole shell (one key's rule
// deriving its data from another key's). It stood in JetBrains.Application.UI.Actions.ActionManager before part 034;
// every caller imports this namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Lifetimes;

namespace JetBrains.Application.DataContext
{
  public class DataContexts
  {
    private readonly List<IDataRule> myRules = new List<IDataRule>();
    private readonly Func<Type, object> myComponents;

    public DataContexts(Func<Type, object> components)
    {
      myComponents = components ?? (type => null);
    }

    public DataRulesFinder FindDataRules { get; } = new DataRulesFinder();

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
}
