// Stand-in for the IDE's front-end helpers (JetBrains.IDE.UI.Extensions.Properties.IdMap): the ids under which the
// back end's nodes are shown in the front end's lists and trees, and the node of an id. Working.
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.IDE.UI.Extensions.Properties
{
  public class IdMap<T>
  {
    private readonly object myLock = new object();
    private readonly Dictionary<string, T> myNodes = new Dictionary<string, T>();
    private readonly Dictionary<T, string> myIds = new Dictionary<T, string>();
    private int myNextId;

    /// <summary>The node's id, made on first use; a node keeps its id until it is removed.</summary>
    public string AddAndGenerateId(T node)
    {
      lock (myLock)
      {
        if (myIds.TryGetValue(node, out var id))
          return id;
        id = (++myNextId).ToString();
        myIds[node] = id;
        myNodes[id] = node;
        return id;
      }
    }

    /// <summary>As <see cref="AddAndGenerateId"/>, the node being removed again when the lifetime ends.</summary>
    public string AddNode(Lifetime lifetime, T node)
    {
      var id = AddAndGenerateId(node);
      lifetime.OnTermination(() => RemoveByNode(node));
      return id;
    }

    public bool TryGetNode(string id, out T node)
    {
      lock (myLock)
        return myNodes.TryGetValue(id, out node);
    }

    public void RemoveByNode(T node)
    {
      lock (myLock)
      {
        if (!myIds.TryGetValue(node, out var id))
          return;
        myIds.Remove(node);
        myNodes.Remove(id);
      }
    }

    public void Clear()
    {
      lock (myLock)
      {
        myIds.Clear();
        myNodes.Clear();
      }
    }
  }
}
