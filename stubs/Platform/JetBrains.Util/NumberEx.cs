// Stand-in for the maker's utility library (JetBrains.Util number extensions): a C-style flag as a bool.
namespace JetBrains.Util
{
  public static class NumberEx
  {
    public static bool ToBool(this int value) => value != 0;
  }
}
