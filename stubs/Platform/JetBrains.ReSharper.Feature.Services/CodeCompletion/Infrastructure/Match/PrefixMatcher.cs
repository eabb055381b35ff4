// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match.PrefixMatcher): matches a name against the
// typed text, ignoring case: at its start (prefix style) or anywhere in it (substring style). A null prefix matches
// nothing.
using System;
using JetBrains.Text;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match
{
  public class PrefixMatcher
  {
    public PrefixMatcher(string prefix, IdentifierMatchingStyle style)
    {
      Prefix = prefix;
      Style = style;
    }

    public string Prefix { get; }
    public IdentifierMatchingStyle Style { get; }

    /// <summary>How the name matched, or null when it doesn't.</summary>
    public MatchingResult Match(string name)
    {
      if (Prefix == null || name == null) return null;
      var index = name.IndexOf(Prefix, StringComparison.OrdinalIgnoreCase);
      if (index < 0 || index > 0 && Style == IdentifierMatchingStyle.Prefix) return null;
      return new MatchingResult(index, Prefix.Length);
    }
  }
}
