/*
 * Creates the architecture diagram's elements. The node creators wrap a project, an assembly or a
 * solution folder, and both reference creators go through CreateEdge. CreateEdge links two nodes
 * only if the graph already holds nodes for both ends. A project reference gets its target by
 * resolving the reference, while an output-assembly reference is given its target project by the
 * caller.
 */
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// Makes project and assembly nodes, solution-folder groups, and reference edges between the
  /// nodes the graph already holds for the reference's owner and target.
  /// </summary>
  [SolutionComponent]
  public class ArchitectureElementBuilder : IArchitectureElementBuilder
  {
    public IDiagramGraphNode CreateProjectNode(IProject project)
    {
      return new ArchitectureProjectNode(project);
    }

    public IDiagramGraphNode CreateAssemblyNode(IAssembly assembly)
    {
      return new ArchitectureAssemblyNode(assembly);
    }

    public IDiagramGraphNode CreateSolutionFolderNode(IProject solutionFolder)
    {
      return new SolutionFolderGroupNode(solutionFolder);
    }

    public IArchitectureModuleToModuleReference CreateProjectRefrerenceNode(IProjectModelGraph graph, IProjectToProjectReference reference)
    {
      // An unresolved reference gives a null target and therefore no edge.
      return CreateEdge(graph, reference, reference.ResolveResult(), DependencyType.PROJECT_DEPENDENCY);
    }

    public IArchitectureModuleToModuleReference CreateProjectOutputRefrerenceNode(IProjectModelGraph graph, IProjectToAssemblyReference reference,
      IProject targetProject)
    {
      return CreateEdge(graph, reference, targetProject, DependencyType.OutputAssemblyReference);
    }

    private static IArchitectureModuleToModuleReference CreateEdge(IProjectModelGraph graph, IProjectToModuleReference reference,
      IProject target, DependencyType type)
    {
      // Returns null instead of throwing when the target or either end node is missing, so callers
      // must check the result, and nodes must be in the graph before their edges are built.
      if (target == null)
        return null;
      var sourceNode = graph.TryGetGraphElement(reference.OwnerModule) as IProjectModelNode;
      var targetNode = graph.TryGetGraphElement(target) as IProjectModelNode;
      if (sourceNode == null || targetNode == null)
        return null;
      return new ArchitectureModuleReference(reference, sourceNode, targetNode, type);
    }
  }
}
