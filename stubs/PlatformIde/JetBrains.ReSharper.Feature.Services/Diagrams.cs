// Stand-in for the IDE's diagram services (JetBrains.ReSharper.Feature.Services.Diagrams): the options a type diagram
// is opened with, and tree descriptors whose types can be shown on one. Plain: they hold what they are given.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Feature.Services.Diagrams
{
  /// <summary>How a type diagram is opened: which groups start collapsed.</summary>
  public class TypeDependenciesOptions
  {
    public TypeDependenciesOptions(object owner, Func<IDiagramGroupNode, IDiagramGraph, bool> shouldInitiallyCollapse)
    {
      Owner = owner;
      ShouldInitiallyCollapse = shouldInitiallyCollapse;
    }

    public object Owner { get; }
    public Func<IDiagramGroupNode, IDiagramGraph, bool> ShouldInitiallyCollapse { get; }

    /// <summary>Collapses the groups holding more than ten items, except those the exception keeps open.</summary>
    public static bool CollapseBigFoldersFunc(IDiagramGroupNode node, IDiagramGraph graph, Func<IDiagramGroupNode, bool> exception) =>
      !exception(node) && JetBrains.Application.UI.Diagramming.GraphUtils.GetNestedItemsCount(node) > 10;
  }

  /// <summary>A tree descriptor whose types can be shown on a diagram.</summary>
  public interface ICanShowOnDiagramDescriptor
  {
    IEnumerable<ITypeElement> GetTypeElementsForDiagram();
    TypeDependenciesOptions DiagrammingOptions { get; }
  }

  public static class CanShowOnDiagramDescriptorEx
  {
    public static bool HasTypeElementsForDiagram(this ICanShowOnDiagramDescriptor descriptor) => descriptor.GetTypeElementsForDiagram().Any();
  }
}
