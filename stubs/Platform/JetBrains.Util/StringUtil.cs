// Stand-in for the maker's utility library (JetBrains.Util.StringUtil): string helpers.
namespace JetBrains.Util
{
  public static class StringUtil
  {
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    public static bool IsNotEmpty(this string value) => !string.IsNullOrEmpty(value);

    public static bool IsEmpty(string value) => string.IsNullOrEmpty(value);

    public static bool Contains(this string value, char c) => value.IndexOf(c) >= 0;

    /// <summary>The last index of the character, compared as the comparison kind says.</summary>
    public static int LastIndexOf(this string value, char c, System.StringComparison comparison) => value.LastIndexOf(c.ToString(), comparison);

    public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

    /// <summary>A name made of random letters and digits.</summary>
    public static string GenerateRandomName() => System.Guid.NewGuid().ToString("N").Substring(0, 12);

    /// <summary>The text with its first letter in upper case.</summary>
    public static string Capitalize(this string text) => string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);

    public static bool IsNewLine(string text) => text == "\n" || text == "\r\n" || text == "\r";

    /// <summary>The text before the first occurrence of the part; all of it when the part is not there.</summary>
    public static string SubstringBefore(this string text, string part)
    {
      var index = text.IndexOf(part, System.StringComparison.Ordinal);
      return index < 0 ? text : text.Substring(0, index);
    }

    /// <summary>The text after the first occurrence of the part; none when the part is not there.</summary>
    public static string SubstringAfter(this string text, string part)
    {
      var index = text.IndexOf(part, System.StringComparison.Ordinal);
      return index < 0 ? "" : text.Substring(index + part.Length);
    }

    /// <summary>The lines of the text, split at "\r\n", "\n" or "\r".</summary>
    public static string[] SplitByNewLine(this string text) => text.Split(new[] {"\r\n", "\n", "\r"}, System.StringSplitOptions.None);

    public static string Join(System.Collections.Generic.IEnumerable<string> values, string separator) => string.Join(separator, values);

    public static string FormatEx(this string format, params object[] args) => string.Format(format, args);

    /// <summary>Wraps the text in double quotes when it is empty or holds a space or a tab.</summary>
    public static string QuoteIfNeeded(this string value) =>
      string.IsNullOrEmpty(value) || value.IndexOfAny(new[] {' ', '\t'}) >= 0 ? "\"" + value + "\"" : value;

    public static string FormatWith(this string format, params object[] args) => string.Format(format, args);
  }
}
