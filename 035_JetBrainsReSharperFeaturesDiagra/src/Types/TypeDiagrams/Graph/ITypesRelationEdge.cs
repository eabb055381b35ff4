using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph
{
  /// <summary>
  /// Represents an edge between two type nodes in the graph.
  /// </summary>
  public interface ITypesRelationEdge : IDiagramGraphEdge
  {
    /// <summary>
    /// Never null; the edge always joins two type nodes, never a member node.
    /// </summary>
    [NotNull]
    ITypeElementNode Source { get; }

    [NotNull]
    ITypeElementNode Target { get; }

    /// <summary>Type of the relation</summary>
    TypeElementDependencyType Type { get; }

    /// <summary>Dependency between the two types.</summary>
    [CanBeNull]
    TypeElementsDependency Dependency { get; }
  }
}
