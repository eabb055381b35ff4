// Stand-in for the maker's utility library (JetBrains.Util.Special): a function of a value that may be null, null
// when it is.
using System;

namespace JetBrains.Util.Special
{
  public static class IfNotNullEx
  {
    public static TResult IfNotNull<T, TResult>(this T value, Func<T, TResult> func) where T : class where TResult : class =>
      value == null ? null : func(value);
  }
}
