// Stand-in for the maker's logging library (JetBrains.Util.Logging.PatternLayout): the text of one log message
// after a pattern: %d{format} the time, %l the level, %c{n} the category (its last n dot-parts), %M the message,
// %n a line break; a width such as %-16c pads the value (left-aligned when negative).
using System;
using System.Text.RegularExpressions;

namespace JetBrains.Util.Logging
{
  public class PatternLayout
  {
    private static readonly Regex ourToken = new Regex(@"%(-?\d+)?([dlcMn])(\{([^}]*)\})?");

    private readonly string myPattern;

    public PatternLayout(string pattern)
    {
      myPattern = pattern;
    }

    public string Format(DateTime time, LoggingLevel level, string category, string message) => ourToken.Replace(myPattern, match =>
    {
      var option = match.Groups[4].Value;
      string value;
      switch (match.Groups[2].Value)
      {
        case "d":
          value = time.ToString(option.Length > 0 ? option : "yyyy-MM-dd HH:mm:ss.fff");
          break;
        case "l":
          value = level.ToString();
          break;
        case "c":
          var parts = (category ?? "").Split('.');
          var count = option.Length > 0 ? Math.Min(int.Parse(option), parts.Length) : parts.Length;
          value = string.Join(".", parts, parts.Length - count, count);
          break;
        case "M":
          value = message;
          break;
        default:
          value = Environment.NewLine;
          break;
      }
      if (!match.Groups[1].Success) return value;
      var width = int.Parse(match.Groups[1].Value);
      return width < 0 ? value.PadRight(-width) : value.PadLeft(width);
    });
  }
}
