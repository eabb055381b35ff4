/*
 * Maps each captured call stack onto a path in a shared BacktraceTree and creates nodes only for
 * addresses not yet seen under a given parent. A dictionary keyed by parent node plus instruction
 * pointer finds existing children. Stacks that share leading addresses therefore share nodes, and
 * each address is resolved to a frame only once per parent.
 */
using System;
using System.Collections.Generic;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Implementation.Inspector
{
  public class BacktraceTreeResolver : IBacktraceTreeResolver
  {
    private readonly IStackframeResolver myStackframeResolver;
    private readonly BacktraceTree.Node myRootNode;

    /// <summary>
    /// Uses default struct equality over both fields; Node does not override Equals, so nodes are
    /// compared by reference.
    /// </summary>
    private struct IndexingKey
    {
      private BacktraceTree.Node myNode;
      private ulong myInstructionPointer;

      public IndexingKey(BacktraceTree.Node node, ulong instructionPointer)
      {
        myNode = node;
        myInstructionPointer = instructionPointer;
      }
    }

    private readonly Dictionary<IndexingKey, BacktraceTree.Node> myChildrenMap = new Dictionary<IndexingKey, BacktraceTree.Node>();

    public BacktraceTreeResolver([NotNull]BacktraceTree backtraceTree, [NotNull]IStackframeResolver stackframeResolver)
    {
      myStackframeResolver = stackframeResolver ?? throw new ArgumentNullException(nameof(stackframeResolver));
      myRootNode = backtraceTree.Root;
    }

    public BacktraceTree.Node Resolve([NotNull] CallStack callstack, out StackTrace stackTrace)
    {
      var node = myRootNode;
      var stackFrames = new List<StackFrame>(callstack.Stack.Length);

      // Walks from Stack[0] onward: for stacks [A,B] and then [A,C], the node for A is reused and
      // only C gets a new child.
      for (var traverseId = 0; traverseId < callstack.Stack.Length; traverseId++)
      {
        var key = new IndexingKey(node, callstack.Stack[traverseId]);
        if (!myChildrenMap.TryGetValue(key, out var child))
        {
          child = new BacktraceTree.Node(node, myStackframeResolver.Resolve(callstack.Stack[traverseId]));
          node.AddChild(child);
          myChildrenMap.Add(key, child);
        }

        // The frame is null when the resolver finds no method for the address, and it is still
        // added so that frames stay index-aligned with Stack.
        stackFrames.Add(child.StackFrame);
        node = child;
      }

      stackTrace = new StackTrace {StackFrames = stackFrames.ToArray()};
      // Returns the deepest node; an empty stack returns the root with an empty trace.
      return node;
    }
  }
}
