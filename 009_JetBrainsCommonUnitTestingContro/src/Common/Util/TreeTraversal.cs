using System;
using System.Collections.Generic;

namespace JetBrains.Common.Util
{
  public static class TreeTraversal
  {
    /// <summary>
    /// The root and all nodes below it, each before its children.
    /// </summary>
    public static IEnumerable<T> TraverseTree<T>(this T root, Func<T, IEnumerable<T>> getChildren)
    {
      var stack = new Stack<T>();
      stack.Push(root);
      while (stack.Count > 0)
      {
        var node = stack.Pop();
        yield return node;
        var children = new List<T>(getChildren(node) ?? new T[0]);
        for (var i = children.Count - 1; i >= 0; i--)
          stack.Push(children[i]);
      }
    }
  }
}
