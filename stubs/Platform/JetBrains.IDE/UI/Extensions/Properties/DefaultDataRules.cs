// Stand-in for the IDE's data rules of the front end's controls (JetBrains.IDE.UI.Extensions.Properties.DefaultDataRules):
// a rule that offers a value under a key, given or computed when asked; a value type is offered wrapped. Working.
using System;
using JetBrains.Application.DataContext;
using JetBrains.Util;

namespace JetBrains.IDE.UI.Extensions.Properties
{
  public static class DefaultDataRules
  {
    public static IDataRule CreateDataRule<T>(DataConstant<T> key, T value) where T : class =>
      new DataRule<T>(key.ToString(), key, context => value);

    public static IDataRule CreateDataRule<T>(DataConstant<T> key, Func<IDataContext, T> value) where T : class =>
      new DataRule<T>(key.ToString(), key, value);

    public static IDataRule CreateDataRule<T>(DataConstant<StructWrapper<T>> key, T value) where T : struct =>
      new DataRule<StructWrapper<T>>(key.ToString(), key, context => new StructWrapper<T>(value));

    public static IDataRule CreateDataRule<T>(DataConstant<StructWrapper<T>> key, Func<IDataContext, T> value) where T : struct =>
      new DataRule<StructWrapper<T>>(key.ToString(), key, context => new StructWrapper<T>(value(context)));
  }
}
