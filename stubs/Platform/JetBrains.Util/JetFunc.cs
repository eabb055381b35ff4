// Stand-in for the maker's utility library (JetBrains.Util.JetFunc): shared trivial delegates.
using System;

namespace JetBrains.Util
{
  public static class JetFunc<T>
  {
    public static readonly Func<T, T> Identity = x => x;
    public static readonly Func<T, bool> True = x => true;
    public static readonly Func<T, bool> False = x => false;
  }
}
