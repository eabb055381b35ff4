// Stand-in for the maker's data-flow library (JetBrains.DataFlow.Lifetimes): the older static entry to lifetimes.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class Lifetimes
  {
    /// <summary>Runs the action with a lifetime that ends when the action returns.</summary>
    public static void Using(Action<Lifetime> action) => Lifetime.Using(action);
  }
}
