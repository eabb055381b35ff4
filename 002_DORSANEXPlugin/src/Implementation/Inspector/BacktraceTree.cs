/*
 * Holds a tree of stack frames in which each node keeps one frame and its parent, so a call stack
 * is a path down from a root that has neither a parent nor a frame.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Implementation.Inspector
{
  public class BacktraceTree
  {
    public BacktraceTree()
    {
    }

    /// <summary>
    /// Root has no parent and no frame; resolvers hang each call-stack path beneath it.
    /// </summary>
    public Node Root = new Node(null, null);

    public class Node
    {
      public const int EmptyTraverseId = -1;

      [CanBeNull]
      public readonly StackFrame StackFrame;

      public Node Parent { get; }
      private List<Node> myChildren = new List<Node>();
      public int TraverseId = EmptyTraverseId;

      public Node(Node parent, [CanBeNull]StackFrame stackFrame)
      {
        Parent = parent;
        StackFrame = stackFrame;
      }

      public void AddChild([NotNull]Node child)
      {
        myChildren.Add(child);
      }
    }
  }
}
