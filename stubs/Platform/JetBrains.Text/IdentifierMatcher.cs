// Stand-in for the IDE platform's identifier matching (JetBrains.Text.IdentifierMatcher, IdentifierMatchingStyle):
// whether a name matches what a user typed into a search. Plain: a substring, or a pattern whose '*' stands for
// any run of characters and '?' for one character, found anywhere in the name.
using System;
using System.Text.RegularExpressions;

namespace JetBrains.Text
{
  public enum IdentifierMatchingStyle
  {
    Patterns,
    Substring,

    /// <summary>At the start of the name only (code completion's lookup).</summary>
    Prefix
  }

  public class IdentifierMatcher
  {
    private readonly string myFilter;
    private readonly Regex myPattern;
    private readonly StringComparison myComparison;

    public IdentifierMatcher(string filter) : this(filter, IdentifierMatchingStyle.Patterns)
    {
    }

    public IdentifierMatcher(string filter, IdentifierMatchingStyle style, bool ignoreCase = false)
    {
      myFilter = filter;
      myComparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
      if (style == IdentifierMatchingStyle.Patterns)
        myPattern = new Regex(Regex.Escape(filter).Replace("\\*", ".*").Replace("\\?", "."),
          ignoreCase ? RegexOptions.IgnoreCase | RegexOptions.CultureInvariant : RegexOptions.CultureInvariant);
    }

    public string Filter => myFilter;

    public bool Matches(string name) =>
      name != null && (myPattern?.IsMatch(name) ?? name.IndexOf(myFilter, myComparison) >= 0);
  }
}
