using System;
using System.Collections.Generic;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.TreeStructure
{
  /// <summary>
  /// A change under a node of a tree: a child removed (OldChild), added (NewChild) or replaced (both) at Index; with
  /// neither, the node's children are to be read again.
  /// </summary>
  public sealed class NodeUpdatedEventArgs<T>
  {
    public NodeUpdatedEventArgs(T node, T oldChild, T newChild, int index)
    {
      Node = node;
      OldChild = oldChild;
      NewChild = newChild;
      Index = index;
    }

    public T Node { get; }
    public T OldChild { get; }
    public T NewChild { get; }
    public int Index { get; }
  }

  /// <summary>The structure of a tree shown as a list: its root, each node's children and whether it is expanded.</summary>
  public interface ITreeListStructureProvider<T>
  {
    T Root { get; }
    bool HasChildren(T node);
    IList<T> GetChildren(T node);
    void SetIsExpanded(T node, bool isExpanded);
    ISignal<NodeUpdatedEventArgs<T>> NodeUpdated { get; }
  }

  public static class TreeListStructureProviderEx
  {
    /// <summary>The structure's changes as a provider; a handler gets each change from its advice on, not the last one.</summary>
    public static IDataProvider<NodeUpdatedEventArgs<T>> ToUpdatedNodeProvider<T>(this ITreeListStructureProvider<T> structure) =>
      new EventProvider<T>(structure.NodeUpdated);

    private sealed class EventProvider<T> : IDataProvider<NodeUpdatedEventArgs<T>>
    {
      private readonly ISignal<NodeUpdatedEventArgs<T>> mySignal;

      public EventProvider(ISignal<NodeUpdatedEventArgs<T>> signal)
      {
        mySignal = signal;
      }

      public NodeUpdatedEventArgs<T> Value => null;

      public void Advise(Lifetime lifetime, Action<NodeUpdatedEventArgs<T>> handler) => mySignal.Advise(lifetime, handler);
    }
  }
}
