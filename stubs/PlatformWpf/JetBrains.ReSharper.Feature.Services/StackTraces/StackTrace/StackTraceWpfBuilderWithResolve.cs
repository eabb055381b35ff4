// Stand-in for the IDE's stack trace explorer
// (JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace.StackTraceWpfBuilderWithResolve): renders a parsed
// stack trace for WPF on the background it is given. Plain: it collects the text lines and frames it visits; no links
// are resolved.
using System.Collections.Generic;
using System.Windows.Media;
using JetBrains.IDE.StackTrace;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.UI.ActiveText;
using JetBrains.Util.StackTraceParser;

namespace JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace
{
  public class StackTraceWpfBuilderWithResolve : IStackTraceWpfBuilderWithResolve
  {
    public StackTraceWpfBuilderWithResolve(Lifetime lifetime, ISolution solution, LinkNavigator linkNavigator,
      StackTracePathResolverCache pathResolverCache, string text, Color expectedBackground)
    {
      Background = expectedBackground;
    }

    public Color Background { get; }
    public IList<string> Lines { get; } = new List<string>();

    public void VisitNode(StackTraceNode node)
    {
      if (node.Kind == StackTraceNodeKind.Text || node.Kind == StackTraceNodeKind.Frame)
        Lines.Add(node.Text);
    }
  }
}
