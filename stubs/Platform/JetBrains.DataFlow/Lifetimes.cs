// Stand-in for the maker's data-flow library (JetBrains.DataFlow.Lifetimes, EternalLifetime): the older static entry to
// lifetimes.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class Lifetimes
  {
    /// <summary>Runs the action with a lifetime that ends when the action returns.</summary>
    public static void Using(Action<Lifetime> action) => Lifetime.Using(action);

    /// <summary>A lifetime nested in the parent: it ends when terminated or when the parent ends.</summary>
    public static LifetimeDefinition Define(Lifetime parent) => Lifetime.Define(parent);

    /// <summary>A nested definition named by the id; the action, if any, runs on it at once.</summary>
    public static LifetimeDefinition Define(Lifetime parent, string id, Action<LifetimeDefinition, Lifetime> atomicAction = null,
      object logger = null)
    {
      var definition = new LifetimeDefinition(parent) { Id = id };
      atomicAction?.Invoke(definition, definition.Lifetime);
      return definition;
    }

    public static T Using<T>(Func<Lifetime, T> action) => Lifetime.Using(action);

    /// <summary>A lifetime that ends when either of the two ends.</summary>
    public static Lifetime CreateIntersection(Lifetime a, Lifetime b) => Lifetime.Intersect(a, b);

    /// <summary>A definition whose lifetime ends when either lifetime ends.</summary>
    public static LifetimeDefinition CreateIntersection2(Lifetime a, Lifetime b) => Lifetime.Define(Lifetime.Intersect(a, b));
  }

  /// <summary>The lifetime that never ends.</summary>
  public static class EternalLifetime
  {
    public static Lifetime Instance => Lifetime.Eternal;
  }

  public static class LifetimeBracketEx
  {
    /// <summary>Runs <paramref name="opening"/> now and <paramref name="closing"/> when the lifetime ends.</summary>
    public static void AddBracket(this Lifetime lifetime, Action opening, Action closing) => lifetime.Bracket(opening, closing);
  }
}
