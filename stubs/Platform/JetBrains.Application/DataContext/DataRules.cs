// Stand-in for the IDE platform's data rules (JetBrains.Application.DataContext.IDataRule, DefaultDataRules): a value
// that a component offers the data context under a key, given or computed when asked. Working.
using System;
using JetBrains.Util;

namespace JetBrains.Application.DataContext
{
  public interface IDataRule
  {
    /// <summary>The name of the key the value is offered under.</summary>
    string ConstantName { get; }

    object GetValue(IDataContext context);
  }

  public static class DefaultDataRules
  {
    public static IDataRule CreateDataRule<T>(DataConstant<T> constant, T value) where T : class =>
      new DataRule(constant.Name, _ => value);

    public static IDataRule CreateDataRule<T>(DataConstant<T> constant, Func<IDataContext, T> value) where T : class =>
      new DataRule(constant.Name, context => value(context));

    /// <summary>A value type is offered wrapped.</summary>
    public static IDataRule CreateDataRule<T>(DataConstant<StructWrapper<T>> constant, T value) where T : struct =>
      new DataRule(constant.Name, _ => new StructWrapper<T>(value));

    public static IDataRule CreateDataRule<T>(DataConstant<StructWrapper<T>> constant, Func<IDataContext, T> value) where T : struct =>
      new DataRule(constant.Name, context => new StructWrapper<T>(value(context)));

    private sealed class DataRule : IDataRule
    {
      private readonly Func<IDataContext, object> myValue;

      public DataRule(string constantName, Func<IDataContext, object> value)
      {
        ConstantName = constantName;
        myValue = value;
      }

      public string ConstantName { get; }

      public object GetValue(IDataContext context) => myValue(context);

      public override string ToString() => ConstantName;
    }
  }
}
