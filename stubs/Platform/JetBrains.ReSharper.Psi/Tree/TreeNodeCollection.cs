// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree.TreeNodeCollection): child nodes of a kind.
using System.Collections;
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi.Tree
{
  public struct TreeNodeCollection<T> : IEnumerable<T> where T : ITreeNode
  {
    private readonly IReadOnlyList<T> myNodes;

    public TreeNodeCollection(IReadOnlyList<T> nodes)
    {
      myNodes = nodes;
    }

    public int Count => myNodes?.Count ?? 0;

    public IEnumerator<T> GetEnumerator() => (myNodes ?? new T[0]).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
