// Stand-in for the IDE platform's data rules (JetBrains.Application.DataContext.IDataRule, the data context made of
// them and GetComponent): a control gives the data of its selection as rules, and an action gets them through a
// data context. Plain: the first rule of a key gives its value; components come from the container.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Components;

namespace JetBrains.Application.DataContext
{
  public interface IDataRule
  {
    object Key { get; }
    object Value { get; }
  }

  public class RulesDataContext : IDataContext
  {
    private readonly IDataRule[] myRules;
    private readonly ComponentContainer myComponents;

    public RulesDataContext(IEnumerable<IDataRule> rules, ComponentContainer components)
    {
      myRules = rules.ToArray();
      myComponents = components;
    }

    public T GetData<T>(DataConstant<T> key) where T : class => myRules.FirstOrDefault(rule => ReferenceEquals(rule.Key, key))?.Value as T;

    public T TryGetComponent<T>() where T : class => myComponents?.TryGetComponent<T>();
  }

  public static class DataContextEx
  {
    /// <summary>Throws when the context reaches no such component.</summary>
    public static T GetComponent<T>(this IDataContext context) where T : class =>
      context.TryGetComponent<T>() ?? throw new InvalidOperationException($"No component {typeof(T)} in the data context");
  }
}
