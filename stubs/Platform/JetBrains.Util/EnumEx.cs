// Stand-in for the maker's utility library (JetBrains.Util.EnumEx): the values of an enum, typed.
using System;
using System.Linq;

namespace JetBrains.Util
{
  public static class EnumEx
  {
    public static T[] GetValues<T>() where T : struct => Enum.GetValues(typeof(T)).Cast<T>().ToArray();
  }
}
