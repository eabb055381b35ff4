// Stand-in for the maker's data-flow library (JetBrains.DataFlow.PropertyBinding): a target property that follows a
// property of the value that a source property holds, or a fallback while it holds none. Plain: working.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class PropertyBinding
  {
    public static readonly Func<Lifetime, IProperty<bool>> False = lifetime => new Property<bool>(lifetime, "False", false);

    public static void CreateCascading<TSource, TValue>(Lifetime lifetime, IProperty<TSource> source,
      Func<TSource, IProperty<TValue>> select, Func<Lifetime, IProperty<TValue>> fallback, IProperty<TValue> target)
      where TSource : class
    {
      var inner = new SequentialLifetimes(lifetime);
      source.Advise(lifetime, value =>
      {
        var innerLifetime = inner.Next();
        (value == null ? fallback(innerLifetime) : select(value)).FlowInto(innerLifetime, target);
      });
    }
  }
}
