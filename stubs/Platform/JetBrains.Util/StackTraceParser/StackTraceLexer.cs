// Stand-in for the maker's utility library (JetBrains.Util.StackTraceParser.StackTraceLexer): splits a stack trace
// into lines. A working replacement.
using System.Collections.Generic;
using JetBrains.Text;

namespace JetBrains.Util.StackTraceParser
{
  public class StackTraceLexer
  {
    public StackTraceLexer(StringBuffer buffer)
    {
      Buffer = buffer;
    }

    public StringBuffer Buffer { get; }

    /// <summary>Each line with its start offset.</summary>
    public IEnumerable<KeyValuePair<int, string>> Lines()
    {
      var text = Buffer.Text;
      var start = 0;
      while (start <= text.Length)
      {
        var end = text.IndexOf('\n', start);
        if (end < 0) end = text.Length;
        yield return new KeyValuePair<int, string>(start, text.Substring(start, end - start));
        start = end + 1;
      }
    }
  }
}
