// Stand-in for the maker's data-flow library (JetBrains.DataFlow property extensions): a nested lifetime for each
// period in which a property has a value of a kind; it ends when the value changes or the given lifetime ends.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class PropertyWhenEx
  {
    /// <summary>Calls the handler for each value (now too), with a lifetime that lasts until the next value.</summary>
    public static void ForEachValue<T>(this IProperty<T> property, Lifetime lifetime, Action<Lifetime, T> handler) =>
      WhenValue(property, lifetime, _ => true, handler);

    public static void WhenNotNull<T>(this IProperty<T> property, Lifetime lifetime, Action<Lifetime, T> handler) where T : class =>
      WhenValue(property, lifetime, value => value != null, handler);

    public static void WhenTrue(this IProperty<bool> property, Lifetime lifetime, Action<Lifetime> handler) =>
      WhenValue(property, lifetime, value => value, (valueLifetime, _) => handler(valueLifetime));

    public static void WhenFalse(this IProperty<bool> property, Lifetime lifetime, Action<Lifetime> handler) =>
      WhenValue(property, lifetime, value => !value, (valueLifetime, _) => handler(valueLifetime));

    /// <summary>Calls the action once, as soon as the property is false (now, if it is).</summary>
    public static void WhenFalseOnce(this IProperty<bool> property, Lifetime lifetime, Action action)
    {
      var once = new LifetimeDefinition(lifetime);
      property.Advise(once.Lifetime, value =>
      {
        if (value || !once.IsAlive) return;
        once.Terminate();
        action();
      });
    }

    private static void WhenValue<T>(IProperty<T> property, Lifetime lifetime, Func<T, bool> predicate, Action<Lifetime, T> handler)
    {
      var valueLifetimes = new SequentialLifetimes(lifetime);
      property.Advise(lifetime, value =>
      {
        if (predicate(value))
          handler(valueLifetimes.Next(), value);
        else
          valueLifetimes.TerminateCurrent();
      });
    }
  }
}
