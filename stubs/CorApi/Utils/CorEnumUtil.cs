// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.Utils.CorEnumUtil): reads an
// ICorDebug*Enum enumeration to its end.
using JetBrains.Debugger.CorApi.ComInterop;

namespace JetBrains.Debugger.CorApi.Utils
{
  public static class CorEnumUtil
  {
    public delegate int CountFunc(out uint count);
    public delegate int NextFunc<T>(uint celt, T[] values, out uint fetched);

    public static T[] ReadAll<T>(CountFunc getCount, NextFunc<T> next)
    {
      Native.Check(getCount(out var count), "GetCount");
      var result = new T[count];
      if (count == 0) return result;
      Native.Check(next(count, result, out var fetched), "Next");
      if (fetched < count) System.Array.Resize(ref result, (int) fetched);
      return result;
    }
  }
}
