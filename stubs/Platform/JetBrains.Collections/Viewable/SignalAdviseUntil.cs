// Stand-in for the maker's viewable-collections library (JetBrains.Collections.Viewable): a subscription that ends
// itself once the handler answers true.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Collections.Viewable
{
  public static class SignalAdviseUntilEx
  {
    public static void AdviseUntil<T>(this ISource<T> source, Lifetime lifetime, Func<T, bool> handler)
    {
      if (!lifetime.IsAlive) return;
      var definition = lifetime.CreateNested();
      source.Advise(definition.Lifetime, value =>
      {
        if (handler(value)) definition.Terminate();
      });
    }
  }
}
