// Stand-in for the maker's utility library (JetBrains.Util.StackTraceParser.StackTraceLexerUtil): puts a pasted stack
// trace in normal form: line breaks made "\n", each frame ("at ...") on its own line, trailing spaces dropped. A
// working replacement.
using System.Linq;
using System.Text.RegularExpressions;

namespace JetBrains.Util.StackTraceParser
{
  public static class StackTraceLexerUtil
  {
    private static readonly Regex ourFrameStart = new Regex(@"(?<=\S)[ \t]+(?=at [\w<$.`]+[.:])");

    public static string Normalize(string text)
    {
      var lines = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
      return string.Join("\n", lines.Select(line => ourFrameStart.Replace(line, "\n   ").TrimEnd()));
    }
  }
}
