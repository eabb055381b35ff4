// Stand-in for the maker's utility library (JetBrains.Util.StringUtil): string helpers.
namespace JetBrains.Util
{
  public static class StringUtil
  {
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    /// <summary>A hash of the text that is the same on every platform and run (FNV-1a over its characters).</summary>
    public static int GetPlatformIndependentHashCode(this string value)
    {
      unchecked
      {
        var hash = (int) 2166136261;
        foreach (var c in value)
          hash = (hash ^ c) * 16777619;
        return hash;
      }
    }

    /// <summary>A name of twelve random letters.</summary>
    public static string GenerateRandomName() => GenerateRandomName(12);

    /// <summary>The English plural of a word: "change" gives "changes", "category" gives "categories".</summary>
    public static string GetPlural(this string word) =>
      word.EndsWith("y") && word.Length > 1 && "aeiou".IndexOf(word[word.Length - 2]) < 0 ? word.Substring(0, word.Length - 1) + "ies"
      : word.EndsWith("s") || word.EndsWith("x") || word.EndsWith("ch") || word.EndsWith("sh") ? word + "es" : word + "s";

    public static bool IsNotEmpty(this string value) => !string.IsNullOrEmpty(value);

    public static bool IsEmpty(string value) => string.IsNullOrEmpty(value);

    public static bool Contains(this string value, char c) => value.IndexOf(c) >= 0;

    /// <summary>The last index of the character, compared as the comparison kind says.</summary>
    public static int LastIndexOf(this string value, char c, System.StringComparison comparison) => value.LastIndexOf(c.ToString(), comparison);

    public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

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

    /// <summary>A name of the given length made of random lower-case letters.</summary>
    public static string GenerateRandomName(int length)
    {
      var random = new System.Random();
      var chars = new char[length];
      for (var i = 0; i < length; i++) chars[i] = (char) ('a' + random.Next(26));
      return new string(chars);
    }

    /// <summary>The text with its first letter in lower case.</summary>
    public static string Decapitalize(this string text) =>
      string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);

    public static string FormatEx(this string format, params object[] args) => string.Format(format, args);

    /// <summary>Wraps the text in double quotes when it is empty or holds a space or a tab.</summary>
    public static string QuoteIfNeeded(this string value) =>
      string.IsNullOrEmpty(value) || value.IndexOfAny(new[] {' ', '\t'}) >= 0 ? "\"" + value + "\"" : value;

    public static string FormatWith(this string format, params object[] args) => string.Format(format, args);
  }
}
