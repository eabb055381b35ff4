/*
 * Answers questions about the architecture diagram's project graph: whether one node reaches
 * another over project-dependency edges, which nodes lie between two nodes, and what changed
 * between two views. PathExists and GetPath drive GraphUtils.GraphDfs with callbacks, and their
 * results come from the sets those callbacks fill. SolutionDfs walks project references
 * recursively and uses GetTargetProject to turn each reference into a project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.Diagramming.API.Layouts;
using JetBrains.Application.UI.Diagramming.Extensions;
using JetBrains.Application.UI.Diagramming.GroupNodes;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.Diagramming.DiagramsAPI.Layouts;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Build;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph.Elements;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;
using JetBrains.Util.DataStructures;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils
{
  public static class ProjectModelGraphUtils
  {
    /// <summary>
    /// Follows only PROJECT_DEPENDENCY edges; from counts as reached when it is in the graph, so
    /// passing the same node as from and to gives true.
    /// </summary>
    public static bool PathExists(IDiagramGraph graph, IDiagramGraphNode from, IDiagramGraphNode to)
    {
      var visitedNodes = new JetHashSet<IDiagramGraphNode>();
      GraphUtils.GraphDfs(from, graph,
        node =>
        {
          // Rejecting nodes outside the graph or already recorded means each node is recorded
          // once.
          if(!graph.ContainsNode(node) || visitedNodes.Contains(node))
            return false;

          visitedNodes.Add(node);

          return true;
        },
        edge => edge is IProjectModelEdge && ((IProjectModelEdge)edge).Type == DependencyType.PROJECT_DEPENDENCY, node => {});

      return visitedNodes.Contains(to);
    }

    /// <summary>
    /// True when some ModulesPathEdge with a target and both ends in this view has no
    /// project-dependency path between its ends; false when no such edge exists.
    /// </summary>
    public static bool HasAnyPath(IArcitectureViewGraph graph)
    {
      return
        graph.PersistentOwner.Edges.OfType<ModulesPathEdge>().Where(edge => edge.Target != null && graph.ContainsNode(edge.Source) && graph.ContainsNode(edge.Target)).
          Any(edge => !PathExists(graph, edge.Source, edge.Target));
    }

    /// <summary>
    /// Removals come from the old view and additions from the new one; an element present in both
    /// views appears in neither list.
    /// </summary>
    public static GraphDiff GetDiff(IArcitectureViewGraph oldView, IArcitectureViewGraph newView)
    {
      var diff = new GraphDiff();

      foreach(var node in oldView.Nodes)
      {
        if (!newView.ContainsNodeOrGroup(node))
          diff.ElementsToRemove.Add(node);
      }

      foreach (var groupNode in oldView.GroupNodes)
      {
        if (!newView.GroupNodes.Contains(groupNode))
          diff.ElementsToRemove.Add(groupNode);
      }

      foreach (var edge in oldView.Edges)
      {
        if (!newView.ContainsEdge(edge))
          diff.ElementsToRemove.Add(edge);
      }

      foreach (var node in newView.Nodes)
      {
        if (!oldView.ContainsNodeOrGroup(node))
          diff.NewElements.Add(node);
      }

      foreach (var groupNode in newView.GroupNodes)
      {
        if (!oldView.GroupNodes.Contains(groupNode))
          diff.NewElements.Add(groupNode);
      }

      foreach (var edge in newView.Edges)
      {
        if (!oldView.ContainsEdge(edge))
          diff.NewElements.Add(edge);
      }

      return diff;
    }
    

    /// <summary>
    /// Follows project-model edges except PACKAGE edges; localPath mirrors the current branch,
    /// pushed on entry and popped by the leave callback.
    /// </summary>
    public static ICollection<IDiagramGraphNode> GetPath(IDiagramGraphNode from, IDiagramGraphNode to, IDiagramGraph graph)
    {
      var localPath = new Stack<IDiagramGraphNode>();
      var result = new JetHashSet<IDiagramGraphNode>();

      GraphUtils.GraphDfs(from, graph,
        node =>
        {
          // On reaching to, the whole current branch joins the result before to is pushed, so to
          // is not added; for branch A, B, C with to equal to C, A and B are added.
          if (node.Equals(to))
          {
            result.AddRange(localPath);
            localPath.Push(to);
          }
          else
            localPath.Push(node);

          return true;
        },
        edge => edge is IProjectModelEdge && ((IProjectModelEdge)edge).Type != DependencyType.PACKAGE,
        node => localPath.Pop());

      // Dropping from leaves only the intermediate nodes, so the example above yields B.
      result.Remove(from);
      return result;
    }

    public static bool ContainsReference(this IProjectModelGraph graph, [NotNull] IProjectToProjectReference reference)
    {
      if(graph.TryGetGraphElement(reference) == null)
        return false;

      return true;
    }

    /// <summary>
    /// Merges the user-view projects found under every element into one set, reading the project
    /// model under a read lock.
    /// </summary>
    public static ICollection<IProject> CollectProjects(List<IProjectModelElement> elements)
    {
      using(ReadLockCookie.Create())
      {
        var selectedProjects = new HashSet<IProject>();
        foreach(var element in elements)
        {
          var visitor = new UserProjectsCollector();
          element.Accept(visitor);
          selectedProjects.AddRange(visitor.SelectedProjects);
        }

        return selectedProjects;
      }
    }

    /// <summary>
    /// Stops at once when moduleFunc rejects project; otherwise, for each reference that resolves
    /// to a project, recurses into that project when the graph has no element for it, then calls
    /// referenceAction, so deeper references are handled first.
    /// </summary>
    public static void SolutionDfs([NotNull] IProject project, [NotNull] IDiagramGraph graph, OutputAssemblies outputAssembliesService,
      Func<IProject, bool> moduleFunc,
      Action<IProjectToModuleReference, IProject> referenceAction)
    {
      if(!moduleFunc(project))
        return;

      foreach(var reference in project.GetAllModuleReferences())
      {
        if(reference == null)
          continue;

        var targetProject = GetTargetProject(reference, outputAssembliesService);

        if(targetProject == null)
          continue;

        if(!graph.GetGraphElement(targetProject))
          SolutionDfs(targetProject, graph, outputAssembliesService, moduleFunc, referenceAction);

        referenceAction(reference, targetProject);
      }
    }

    /// <summary>
    /// Project references resolve directly, and assembly references map to the project whose output
    /// they are; other or unresolved references give null.
    /// </summary>
    internal static IProject GetTargetProject(IProjectToModuleReference reference, OutputAssemblies outputAssembliesService)
    {
      var projectReference = reference as IProjectToProjectReference;
      if(projectReference != null)
        return projectReference.ResolveResult();

      var assemblyReference = reference as IProjectToAssemblyReference;
      if(assemblyReference != null)
      {
        var assembly = assemblyReference.ResolveResult() as IAssembly;
        return assembly == null ? null : outputAssembliesService.GetProjectByOutputAssembly(assembly);
      }

      return null;
    }
  }

  /// <summary>
  /// Records every visited project for which IsProjectFromUserView is true.
  /// </summary>
  class UserProjectsCollector : RecursiveProjectVisitor
  {
    public UserProjectsCollector()
    {
      SelectedProjects = new HashSet<IProject>();
    }

    [NotNull]
    public ICollection<IProject> SelectedProjects { get; protected set; }

    public override void VisitProject(IProject project)
    {
      base.VisitProject(project);

      if(project != null && project.IsProjectFromUserView())
      {
        SelectedProjects.Add(project);
      }
    }
  }
}
