// Stand-in for the IDE platform's data rules (JetBrains.Application.DataContext: IDataRule, IDataRuleProvider,
// DataRules, DataContextEx): a rule gives the data under one key, as a value or computed from the context; a control
// that provides rules adds them to the contexts made on it; lists of rules are built by chaining AddRule; a context
// made of rules answers from the first rule of a key and gets components from the container.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Components;

namespace JetBrains.Application.DataContext
{
  public interface IDataRule
  {
    string Name { get; }
    object DataConstant { get; }

    /// <summary>The data, or null when the rule gives none in the context.</summary>
    object Evaluate(IDataContext context);
  }

  public interface IDataRuleProvider
  {
    IEnumerable<IDataRule> GetDataRules();
  }

  public class DataRule<T> : IDataRule where T : class
  {
    private readonly Func<IDataContext, T> myEvaluate;

    public DataRule(string name, DataConstant<T> constant, Func<IDataContext, T> evaluate)
    {
      Name = name;
      Constant = constant;
      myEvaluate = evaluate;
    }

    public string Name { get; }
    public DataConstant<T> Constant { get; }
    object IDataRule.DataConstant => Constant;
    public object Evaluate(IDataContext context) => myEvaluate(context);
    public override string ToString() => Name + ": " + Constant;
  }

  public static class DataRules
  {
    public static IList<IDataRule> AddRule<T>(string name, DataConstant<T> constant, T value) where T : class =>
      new List<IDataRule>().AddRule(name, constant, value);

    public static IList<IDataRule> AddRule<T>(string name, DataConstant<T> constant, Func<IDataContext, T> evaluate) where T : class =>
      new List<IDataRule>().AddRule(name, constant, evaluate);

    public static IList<IDataRule> AddRule<T>(this IList<IDataRule> rules, string name, DataConstant<T> constant, T value) where T : class =>
      rules.AddRule(name, constant, context => value);

    public static IList<IDataRule> AddRule<T>(this IList<IDataRule> rules, string name, DataConstant<T> constant, Func<IDataContext, T> evaluate)
      where T : class
    {
      rules.Add(new DataRule<T>(name, constant, evaluate));
      return rules;
    }
  }

  public class RulesDataContext : IDataRulesContext
  {
    private readonly IDataRule[] myRules;
    private readonly ComponentContainer myComponents;

    public RulesDataContext(IEnumerable<IDataRule> rules, ComponentContainer components)
    {
      myRules = rules.ToArray();
      myComponents = components;
    }

    public object GetDataByConstant(object constant) => myRules.FirstOrDefault(rule => ReferenceEquals(rule.DataConstant, constant))?.Evaluate(this);
    public T GetData<T>(DataConstant<T> key) where T : class => GetDataByConstant(key) as T;
    public T TryGetComponent<T>() where T : class => myComponents?.TryGetComponent<T>();
  }

  public static class DataContextEx
  {
    /// <summary>Throws when the context reaches no such component.</summary>
    public static T GetComponent<T>(this IDataContext context) where T : class =>
      context.TryGetComponent<T>() ?? throw new InvalidOperationException("No component " + typeof(T) + " in the data context");

    public static bool CheckAllNotNull(this IDataContext context, params object[] constants)
    {
      foreach (var constant in constants)
        if (!(context is IDataRulesContext rules) || rules.GetDataByConstant(constant) == null)
          return false;
      return true;
    }
  }

  /// <summary>A context that answers from rules, so data can be asked for by the key object alone.</summary>
  public interface IDataRulesContext : IDataContext
  {
    object GetDataByConstant(object constant);
  }
}
