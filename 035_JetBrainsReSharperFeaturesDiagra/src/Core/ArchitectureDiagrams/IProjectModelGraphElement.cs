using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// A graph element that stands for a project-model element, known by the element's persistent id
  /// so that it can be bound again to a reloaded solution.
  /// </summary>
  public interface IProjectModelGraphElement : IDiagramGraphElement
  {
    string SolutionIdentifier { get; }
    ElementKind Kind { get; set; }
    bool IsBinded { get; set; }
    void Bind(IProjectModelElement projectModelElement);

    [CanBeNull]
    IProjectModelElement GetProjectModelElement(ISolution solution);
  }

  public interface IProjectModelNode : IProjectModelGraphElement, IDiagramGraphNode
  {
  }

  public interface IProjectModelEdge : IProjectModelGraphElement, IDiagramGraphEdge
  {
    DependencyType Type { get; set; }
  }

  public interface IArchitectureProjectNode : IProjectModelNode
  {
  }

  public interface IArchitectureAssemblyNode : IProjectModelNode
  {
  }

  /// <summary>A reference of one module to another; its weight is the number of usages across it.</summary>
  public interface IArchitectureModuleToModuleReference : IProjectModelEdge
  {
    int Weight { get; set; }
  }

  /// <summary>A graph of project-model elements, looked up by the elements or their persistent ids.</summary>
  public interface IProjectModelGraph : IDiagramGraph
  {
    [CanBeNull]
    IProjectModelGraphElement TryGetGraphElement(IProjectElement element);

    [CanBeNull]
    IProjectModelGraphElement TryGetGraphElement(string persistentId);
  }
}
