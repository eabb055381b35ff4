// Stand-in for a Roslyn internal (Roslyn.Utilities enumerable extensions).
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Roslyn.Utilities
{
  public static class EnumerableExtensions
  {
    public static ImmutableArray<TResult> SelectAsArray<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector) =>
      source.Select(selector).ToImmutableArray();
  }
}
