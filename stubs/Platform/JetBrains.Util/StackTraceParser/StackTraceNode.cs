// Stand-in for the maker's utility library (a node of the tree JetBrains.Util.StackTraceParser.StackTraceParser
// makes): its kind, where its text starts, its text and children; a visitor walks it.
using System.Collections.Generic;

namespace JetBrains.Util.StackTraceParser
{
  public class StackTraceNode
  {
    public StackTraceNode(StackTraceNodeKind kind, int offset, string text)
    {
      Kind = kind;
      Offset = offset;
      Text = text;
    }

    public StackTraceNodeKind Kind { get; }
    public int Offset { get; }
    public string Text { get; }
    public List<StackTraceNode> Children { get; } = new List<StackTraceNode>();

    /// <summary>The visitor sees this node, then its children in order.</summary>
    public void Accept(IStackTraceVisitor visitor)
    {
      visitor.VisitNode(this);
      foreach (var child in Children)
        child.Accept(visitor);
    }

    public override string ToString() => Kind + ": " + Text;
  }
}
