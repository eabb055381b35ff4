// Stand-in for the maker's utility library (JetBrains.Util Switch): a chain of type cases on a value. A case
// whose type matches runs; a function case gives its result to the rest of the chain, an action case ends it;
// an unmatched value goes on unchanged.
using System;

namespace JetBrains.Util
{
  public static class SwitchEx
  {
    private static readonly object ourHandled = new object();

    public static object Switch<T, TResult>(this object value, Func<T, TResult> func) => value is T matched ? func(matched) : value;

    public static object Switch<T>(this object value, Action<T> action)
    {
      if (!(value is T matched)) return value;
      action(matched);
      return ourHandled;
    }
  }
}
