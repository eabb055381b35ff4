// Stand-in for the maker's utility library (JetBrains.Util.EmptyAction): an action that does nothing.
using System;

namespace JetBrains.Util
{
  public static class EmptyAction
  {
    public static readonly Action Instance = () => { };
  }
}
