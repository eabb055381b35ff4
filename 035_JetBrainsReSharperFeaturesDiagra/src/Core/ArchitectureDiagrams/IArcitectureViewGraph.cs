using System.Linq;
using JetBrains.Application.UI.Diagramming.API;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// The part of a persistent graph that one diagram shows, with how it shows it.
  /// </summary>
  public interface IArcitectureViewGraph : IProjectModelGraph
  {
    IArchitecturePersistentGraph PersistentOwner { get; }

    /// <summary>Whether new and removed elements are shown as such.</summary>
    bool ShowAdvanced { get; }

    /// <summary>Whether routes through hidden modules are shown.</summary>
    bool ShowPathes { get; }

    /// <summary>Whether some route between shown modules runs only through hidden ones.</summary>
    bool HasAnyPath { get; set; }
  }

  public static class ArcitectureViewGraphEx
  {
    /// <summary>Whether the view shows the node, as a node or as a group.</summary>
    public static bool ContainsNodeOrGroup(this IArcitectureViewGraph graph, IDiagramGraphNode node)
    {
      return graph.Nodes.Contains(node) || graph.GroupNodes.Any(groupNode => Equals(groupNode, node));
    }
  }
}
