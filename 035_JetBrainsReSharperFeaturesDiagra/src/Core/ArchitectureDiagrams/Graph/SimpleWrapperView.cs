/*
 * Presents a persistent architecture graph directly as a view graph, with no filtering. Lookups,
 * AddElement and RemoveElement pass straight to the persistent graph. There is no grouping or path
 * support: both display flags read false, there are no group nodes, and Clone or setting
 * HasAnyPath throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph
{
  public class SimpleWrapperView : IArcitectureViewGraph
  {
    private readonly IArchitecturePersistentGraph myPersistentGraph;
    /// <summary>
    /// Belongs to this wrapper alone, starts empty, and is not shared with the persistent graph.
    /// </summary>
    private readonly Dictionary<object, IDiagramGraphElement> myCustomElements = new Dictionary<object, IDiagramGraphElement>();

    public SimpleWrapperView(IArchitecturePersistentGraph persistentGraph)
    {
      myPersistentGraph = persistentGraph;
    }

    public IProjectModelGraphElement TryGetGraphElement(IProjectElement element)
    {
      return myPersistentGraph.TryGetGraphElement(element);
    }

    public IProjectModelGraphElement TryGetGraphElement(string persistentId)
    {
      return myPersistentGraph.TryGetGraphElement(persistentId);
    }

    public void AddElement(IDiagramGraphElement element)
    {
      myPersistentGraph.AddElement(element);
    }

    public bool RemoveElement(IDiagramGraphElement element)
    {
      return myPersistentGraph.RemoveElement(element);
    }

    public ICollection<IDiagramGraphEdge> Edges
    {
      get
      {
        // ToList returns a new list on each access. Adding to or removing from the returned
        // collection changes only that copy; use AddElement or RemoveElement to change the graph.
        return myPersistentGraph.Edges.ToList();
      }
    }

    public ICollection<IDiagramGraphNode> Nodes
    {
      get
      {
        return myPersistentGraph.Nodes.ToList();
      }
    }

    public IArchitecturePersistentGraph PersistentOwner
    {
      get
      {
        return myPersistentGraph;
      }
    }

    public Dictionary<object, IDiagramGraphElement> CustomElements
    {
      get
      {
        return myCustomElements;
      }
    }

    /// <summary>
    /// Grouping is not supported here, so this is always an empty list.
    /// </summary>
    public IEnumerable<IDiagramGroupNode> GroupNodes
    {
      get
      {
        return EmptyList<IDiagramGroupNode>.InstanceList;
      }
    }

    /// <summary>
    /// Always null, which matches GroupNodes being empty.
    /// </summary>
    [CanBeNull]
    public IDiagramGroupNode GetImmediateParent(IDiagramGraphElement element)
    {
      return null;
    }

    public IDiagramGraph Clone()
    {
      throw new NotSupportedException();
    }

    public int GroupingDepth { get; set; }

    public bool ShowAdvanced
    {
      get
      {
        return false;
      }
    }

    public bool ShowPathes
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Reads as false. Setting it throws, so code that records whether paths exist cannot use this
    /// wrapper.
    /// </summary>
    public bool HasAnyPath
    {
      get
      {
        return false;
      }
      set
      {
        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Writes nothing.
    /// </summary>
    public void Dump(TextWriter writer)
    {
    }
  }
}
