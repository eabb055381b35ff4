/*
 * Turns project-model elements into diagram graph elements through an IArchitectureElementBuilder
 * and adds them to the graph. CreateGraphElement is the dispatcher. It hands module references to
 * CreateEdgeFromProjectModel, after first resolving which project produces a referenced assembly.
 * It hands regular and web-site projects to CreateNodeFromProjectModel. GetGraphElement only
 * checks whether an element already has a binding in a project-model graph.
 */
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Build;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  public static class ArchitectureGraphExtentions
  {
    /// <summary>
    /// Project-to-project and project-to-assembly references each get their own builder call, and
    /// the resulting edge is added to the graph and returned.
    /// </summary>
    public static IDiagramGraphEdge CreateEdgeFromProjectModel(this IProjectModelGraph graph,
                                                  [NotNull] IProjectModelElement element,
                                                  IArchitectureElementBuilder builder,
                                                  IProject targetProject = null)
    {
      IArchitectureModuleToModuleReference edgeReference = null;
      var projectModuleReference = element as IProjectToProjectReference;
      //project module reference
      if (projectModuleReference != null)
      {
        edgeReference = builder.CreateProjectRefrerenceNode(graph, projectModuleReference);
      }

      //project-assembly reference
      var moduleAssemblyReference = element as IProjectToAssemblyReference;
      if (moduleAssemblyReference != null)
      {
        // An assembly reference is drawn to the project that outputs the assembly, so a target
        // project must be supplied on this path.
        Assertion.AssertNotNull(targetProject, "targetProject");
        edgeReference = builder.CreateProjectOutputRefrerenceNode(graph, moduleAssemblyReference, targetProject);
      }

      graph.AddElement(edgeReference);
      return edgeReference;
    }

    public static IDiagramGraphNode CreateNodeFromProjectModel(this IDiagramGraph graph,
                                                  [NotNull] IProjectModelElement element,
                                                  IArchitectureElementBuilder builder)
    {
      IDiagramGraphNode node = null;

      var project = element as IProject;

      // Solution folders are also IProject, so the project kind decides between a folder node and
      // a project node.
      if (project != null)
      {
        if (project.ProjectProperties.ProjectKind == ProjectKind.SOLUTION_FOLDER)
          node = builder.CreateSolutionFolderNode(project);
        else
          node = builder.CreateProjectNode(project);
      }
      else if (element is IAssembly)
      {
        node = builder.CreateAssemblyNode(element as IAssembly);
      }

      // Elements that are neither projects nor assemblies give null and leave the graph unchanged.
      if (node != null)
        graph.AddElement(node);

      return node;
    }

    [CanBeNull]
    public static IDiagramGraphElement CreateGraphElement(this IProjectModelGraph graph,
                                                  IProjectModelElement element,
                                                  IArchitectureElementBuilder builder)
    {
      var moduleReference = element as IProjectToModuleReference;

      if (moduleReference != null)
      {
        // A project-to-assembly reference needs the project that builds the assembly.
        return graph.CreateEdgeFromProjectModel(element, builder,
          ProjectModelGraphUtils.GetTargetProject(moduleReference, element.GetSolution().GetComponent<OutputAssemblies>()));
      }

      var project = element as IProject;

      if (project != null)
      {
        // Only regular and web-site projects get a node here, so solution folders and other kinds
        // fall through to null.
        if (project.ProjectProperties.ProjectKind == ProjectKind.REGULAR_PROJECT ||
            project.ProjectProperties.ProjectKind == ProjectKind.WEB_SITE)
        {
          return graph.CreateNodeFromProjectModel(element, builder);
        }
      }

      return null;
    }

    public static bool GetGraphElement(this IDiagramGraph graph, [NotNull] IProjectElement element)
    {
      var projectModelGraph = graph as IProjectModelGraph;
      if (projectModelGraph == null)
        return false;

      // An element that is missing from the binding map gives false, and any element found there
      // yields true.
      if (projectModelGraph.TryGetGraphElement(element) == null)
        return false;

      var moduleToModuleReference = element as IProjectToProjectReference;
      if (moduleToModuleReference != null && projectModelGraph.TryGetGraphElement(moduleToModuleReference) == null)
        return true;

      return true;
    }

  }
}
