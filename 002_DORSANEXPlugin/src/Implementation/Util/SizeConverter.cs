/*
 * Formats byte counts for display and parses size strings with 1024-based units.
 */
using System.Text.RegularExpressions;

namespace DORSANEX.Plugin.Implementation.Util
{
  public class SizeConverter
  {
    public static string ConvertToMB(long value)
    {
      // Values below 1024 are shown in bytes, and everything else in MB with one decimal place.
      // For example, 3145728 gives "3.0 MB".
      if (value < 1_024)
        return value + " B";
      return (value / 1_048_576.0).ToString("0.0") + " MB";
    }

    public static long? TryParseBytes(string input)
    {
      // The whole string must match: a number, optional whitespace and a case-sensitive unit. For
      // example, "2 KB" yields 2048.
      var regex = new Regex(@"^(\d+)\s*(B|KB|MB|GB|TB)$");
      var match = regex.Match (input);
      if (match.Groups.Count != 3)
        return null;
      
      var isParsed = long.TryParse(match.Groups[1].Value, out var value);
      if (!isParsed)
        return null;

      switch (match.Groups[2].Value)
      {
        case "B":  return value;
        case "KB": return value * 1024;
        case "MB": return value * 1024 * 1024;
        case "GB":  return value * 1024 * 1024 * 1024;
        case "TB": return value * 1024 * 1024 * 1024 * 1024;
      }
      
      return null;
    }
  }
}
