using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// Makes the architecture graph's nodes and edges for project-model elements.
  /// </summary>
  public interface IArchitectureElementBuilder
  {
    IDiagramGraphNode CreateProjectNode(IProject project);
    IDiagramGraphNode CreateAssemblyNode(IAssembly assembly);
    IDiagramGraphNode CreateSolutionFolderNode(IProject solutionFolder);

    /// <summary>The edge of a project reference between two nodes of the graph, or null when either end has none.</summary>
    IArchitectureModuleToModuleReference CreateProjectRefrerenceNode(IProjectModelGraph graph, IProjectToProjectReference reference);

    /// <summary>The edge of a reference to the output assembly of <paramref name="targetProject"/>, or null when
    /// either end has no node.</summary>
    IArchitectureModuleToModuleReference CreateProjectOutputRefrerenceNode(IProjectModelGraph graph, IProjectToAssemblyReference reference,
      IProject targetProject);
  }
}
