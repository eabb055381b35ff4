// Stand-in for the maker's utility library (JetBrains.Util number extensions): a C-style flag as a bool; a number of
// seconds as a time span.
namespace JetBrains.Util
{
  public static class NumberEx
  {
    public static bool ToBool(this int value) => value != 0;

    public static System.TimeSpan Milliseconds(this int value) => System.TimeSpan.FromMilliseconds(value);

    public static T? ToNullable<T>(this T value) where T : struct => value;

    public static System.TimeSpan Seconds(this int value) => System.TimeSpan.FromSeconds(value);
  }
}
