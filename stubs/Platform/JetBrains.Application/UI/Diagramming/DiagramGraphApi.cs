// Stand-in for the IDE platform's diagramming API (JetBrains.Application.UI.Diagramming.API): the elements of a
// diagram graph (nodes, edges, group nodes) and the graph that holds them. Interfaces only.
using System.Collections.Generic;
using System.IO;

namespace JetBrains.Application.UI.Diagramming.API
{
  public interface IDiagramGraphElement
  {
    string Name { get; }
    bool IsValid { get; set; }
  }

  public interface IDiagramGraphNode : IDiagramGraphElement
  {
    ICollection<IDiagramGraphEdge> Outcoming { get; }
    ICollection<IDiagramGraphEdge> Incoming { get; }
    void Dump(TextWriter writer);
  }

  public interface IDiagramGraphEdge : IDiagramGraphElement
  {
    IDiagramGraphNode Source { get; }
    IDiagramGraphNode Target { get; }
    void Dump(TextWriter writer);
  }

  /// <summary>A node that holds other elements; <see cref="Level"/> is its nesting level, counted from the leaves.</summary>
  public interface IDiagramGroupNode : IDiagramGraphNode
  {
    ICollection<IDiagramGraphElement> NestedElements { get; }
    int Level { get; set; }
  }

  public interface IDiagramGraph
  {
    ICollection<IDiagramGraphNode> Nodes { get; }
    ICollection<IDiagramGraphEdge> Edges { get; }
    IEnumerable<IDiagramGroupNode> GroupNodes { get; }

    /// <summary>Elements a grouping or a view keeps by a key of its own (group nodes by folder, by namespace, …).</summary>
    Dictionary<object, IDiagramGraphElement> CustomElements { get; }

    /// <summary>The number of group levels the last grouping made.</summary>
    int GroupingDepth { get; set; }

    void AddElement(IDiagramGraphElement element);
    bool RemoveElement(IDiagramGraphElement element);
    IDiagramGroupNode GetImmediateParent(IDiagramGraphElement element);
    IDiagramGraph Clone();
    void Dump(TextWriter writer);
  }
}

namespace JetBrains.Application.UI.Diagramming.API
{
  /// <summary>What describes one shown diagram (its view and state); the host asks it nothing here.</summary>
  public interface IDiagramDescriptor
  {
  }
}

namespace JetBrains.Application.UI.Diagramming.API
{
  /// <summary>A change of a diagram graph (the parts name it but make none).</summary>
  public class GraphChange
  {
  }
}
