// Stand-in for the maker's utility library (JetBrains.Util.Special): fluent helpers on any object.
using System;

namespace JetBrains.Util.Special
{
  public static class ObjectEx
  {
    /// <summary>Runs the action on the object and returns the object.</summary>
    public static T With<T>(this T obj, Action<T> action)
    {
      action(obj);
      return obj;
    }
  }
}
