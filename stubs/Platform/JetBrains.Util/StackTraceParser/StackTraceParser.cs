// Stand-in for the maker's utility library (JetBrains.Util.StackTraceParser.StackTraceParser): parses a stack trace
// into a tree: the root holds a node a line, a frame line ("at Type.Method(...) in file:line N") split into its method
// and its file and line. A working replacement.
using System.Text.RegularExpressions;

namespace JetBrains.Util.StackTraceParser
{
  public class StackTraceParser
  {
    private static readonly Regex ourFrame = new Regex(@"^\s*at (?<method>[^(]+\([^)]*\))(?: in (?<file>.+):line (?<line>\d+))?");
    private readonly StackTraceLexer myLexer;

    public StackTraceParser(StackTraceLexer lexer)
    {
      myLexer = lexer;
    }

    public StackTraceNode RootNode { get; private set; }

    public void Parse()
    {
      var root = new StackTraceNode(StackTraceNodeKind.Root, 0, myLexer.Buffer.Text);
      foreach (var line in myLexer.Lines())
      {
        var match = ourFrame.Match(line.Value);
        if (!match.Success)
        {
          root.Children.Add(new StackTraceNode(StackTraceNodeKind.Text, line.Key, line.Value));
          continue;
        }
        var frame = new StackTraceNode(StackTraceNodeKind.Frame, line.Key, line.Value);
        frame.Children.Add(new StackTraceNode(StackTraceNodeKind.Method, line.Key + match.Groups["method"].Index, match.Groups["method"].Value));
        if (match.Groups["file"].Success)
        {
          frame.Children.Add(new StackTraceNode(StackTraceNodeKind.File, line.Key + match.Groups["file"].Index, match.Groups["file"].Value));
          frame.Children.Add(new StackTraceNode(StackTraceNodeKind.Line, line.Key + match.Groups["line"].Index, match.Groups["line"].Value));
        }
        root.Children.Add(frame);
      }
      RootNode = root;
    }
  }
}
