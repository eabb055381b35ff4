/*
 * Builds and projects a dependency graph of the solution's projects and their references.
 * BuildFromSolution walks every user-visible project depth-first under a read lock, creating one
 * persistent node per module and one edge per reference, then adds path edges for indirect
 * reachability. GetViewModel takes that persistent graph and copies out the in-scope part into a
 * view graph, using the settings in GraphInputSettings. It then groups the view graph and hands it
 * to every registered IArchitectureGraphCustomizer. Callers are expected to pass the result of
 * BuildFromSolution into GetViewModel.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DiagramsAPI;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.Diagramming.WPF;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Build;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;
using JetBrains.Util.Logging;
 
 
namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading
{
  [SolutionComponent]
  public class ArchitectureGraphManager : IArchitectureGraphManager
  {
    [NotNull] private readonly ISolution mySolution;
    private readonly GraphGroupingManager myGraphGroupingManager;
    private readonly IFeaturePartsContainer myFeaturePartsContainer;
 
    public ArchitectureGraphManager([NotNull] ISolution solution, GraphGroupingManager graphGroupingManager,
      IFeaturePartsContainer featurePartsContainer)
    {
      mySolution = solution;
      myGraphGroupingManager = graphGroupingManager;
      myFeaturePartsContainer = featurePartsContainer;
    }
 
    public IArchitecturePersistentGraph BuildFromSolution(ISolution solution)
    {
      var fullSolutionGraph = new ArchitecturePersistentGraph(mySolution);
      // Only the element builder comes from the solution argument; the projects, the persistent
      // graph and OutputAssemblies all use the injected mySolution.
      var builder = solution.GetComponent<IArchitectureElementBuilder>();
      using (ReadLockCookie.Create())
      {
        {
          foreach (var project in mySolution.GetAllProjects().Where(project => project.IsProjectFromUserView()))
          {
            ProjectModelGraphUtils.SolutionDfs(project, fullSolutionGraph, mySolution.GetComponent<OutputAssemblies>(),
              module =>
              {
                // A module already in the graph returns false, so SolutionDfs is told it was seen
                // before and no second element is created; a new module returns true.
                var ge = fullSolutionGraph.TryGetGraphElement(module);
                if (ge != null) return false;
                fullSolutionGraph.CreateGraphElement(module, builder);
                return true;
              },
              (reference, target) =>
              {
                // An edge for a reference that already has an element is skipped, which keeps one
                // edge per reference even when several projects reach it.
                var graphElement = fullSolutionGraph.TryGetGraphElement(reference);
                if (graphElement != null) return;
                fullSolutionGraph.CreateEdgeFromProjectModel(reference, builder, target);
              });
          }
        }
      }
 
      BuildAllPossiblePathes(fullSolutionGraph);
      return fullSolutionGraph;
    }
 
    /// <summary>
    /// For each node, finds every node it reaches over non-transitive project-model edges and adds
    /// a ModulesPathEdge to each one that is not itself and not a direct target. Example: with
    /// A→B→C, A gets a path edge to C but not to B. Any exception is logged and swallowed, so the
    /// graph may be left with only some of these edges.
    /// </summary>
    protected virtual void BuildAllPossiblePathes(ArchitecturePersistentGraph fullSolutionGraph)
    {
      try
      {
        foreach (var node in fullSolutionGraph.Nodes)
        {
          // Direct targets are collected before the walk so that they are excluded from path
          // edges.
          var alreadyUsedNodes = node.Outcoming
            .Select(edge => edge.Target).ToHashSet();
          var visitedNodes = JetHashSet<IDiagramGraphNode>.NewInstance();
          GraphUtils.GraphDfs(node, fullSolutionGraph,
            n =>
            {
              if (visitedNodes.Contains(n))
                return false;
              visitedNodes.Add(n);
              return true;
            },
            edge =>
            {
              var projectEdge = edge as IProjectModelEdge;
              // Edges that are not IProjectModelEdge, or are already marked Transitive, are not
              // followed.
              return projectEdge != null && projectEdge.Type != DependencyType.Transitive;
            },
            n => { });
          foreach (var visitedNode in visitedNodes)
          {
            if (visitedNode.Equals(node)) continue;
            if (alreadyUsedNodes.Contains(visitedNode)) continue;
            var edge = new ModulesPathEdge(node, visitedNode);
            fullSolutionGraph.AddEdge(edge);
          }
        }
      }
      catch (Exception finalGraphException)
      {
        Logger.LogException(finalGraphException);
      }
    }
 
    public IArcitectureViewGraph GetViewModel(IArchitecturePersistentGraph persistentGraph,
      GraphInputSettings userInputSettings)
    {
      var viewGraph = new ArchitectureViewModelGraph(mySolution, persistentGraph, userInputSettings.ShowDiff,
        userInputSettings.ShowPaths);
      FillViewModelGraph(persistentGraph, userInputSettings, viewGraph);
      // Grouping runs after filling, and customizers run last, so they see the grouped view graph.
      CreateGroupNodes(userInputSettings, viewGraph);
      var parts = myFeaturePartsContainer.GetFeatureParts<IArchitectureGraphCustomizer>(customizer =>  true);
      foreach (var part in parts)
      {
        part.CustomizeGraph(persistentGraph, userInputSettings, viewGraph);
      }
      return viewGraph;
    }
 
    protected virtual void CreateGroupNodes(GraphInputSettings userInputSettings, ArchitectureViewModelGraph viewGraph)
    {
      myGraphGroupingManager.GroupGraph(viewGraph, userInputSettings.GroupingId);
    }
 
    protected virtual void FillViewModelGraph(IArchitecturePersistentGraph persistentGraph,
      GraphInputSettings userInputSettings,
      ArchitectureViewModelGraph viewGraph)
    {
      using (ReadLockCookie.Create())
      {
        {
          var scope = userInputSettings.Scope;
          foreach (var selectedProject in scope)
          {
            if(!selectedProject.IsValid()) continue;
            // Walks from each valid scope project through the persistent graph; elements are added
            // to the view only when they are in scope.
            ProjectModelGraphUtils.SolutionDfs(selectedProject, persistentGraph,
              mySolution.GetComponent<OutputAssemblies>(),
              module =>
              {
                var existingGraphElement = viewGraph.TryGetGraphElement(module);
                if (existingGraphElement != null) return false;
                if (scope.Contains(module))
                {
                  var ge = persistentGraph.TryGetGraphElement(module);
                  if (ge != null)
                    viewGraph.AddElement(ge);
                }
                // Modules outside the scope still return true, because they never enter viewGraph
                // and so are never treated as already seen.
                return true;
              },
              (reference, target) =>
              {
                var graphElement = viewGraph.TryGetGraphElement(reference);
                if (graphElement != null) return;
                // An edge is shown only when both the referencing module and the target are in
                // scope.
                if (scope.Contains(target) && scope.Contains(reference.OwnerModule))
                {
                  var ge = persistentGraph.TryGetGraphElement(reference);
                  if (ge != null)
                    viewGraph.AddElement(ge);
                }
              });
          }
        }
 
        // In diff mode, elements of kind REMOVED are added regardless of scope, so deletions
        // remain visible.
        if (userInputSettings.ShowDiff)
        {
          foreach (var node in persistentGraph.Nodes.OfType<IProjectModelNode>()
                                                .Where(n => n.Kind == ElementKind.REMOVED))
          {
            viewGraph.AddElement(node);
          }
 
          foreach (var edge in persistentGraph.Edges.OfType<IProjectModelEdge>().Where(n => n.Kind == ElementKind.REMOVED))
          {
            viewGraph.AddElement(edge);
          }
        }
 
        // Transitive edges are handled according to IncludeTransitive. Only project-model edges
        // are considered, and those selected get Type set to Transitive.
        GraphUtils.ProcessTransitiveEdges(viewGraph, userInputSettings.IncludeTransitive, ShouldProcessEdge,
          ProcessTransitiveEdge);
 
        viewGraph.HasAnyPath = ProjectModelGraphUtils.HasAnyPath(viewGraph);
 
        if (userInputSettings.ShowPaths)
        {
          // Path edges are added only when the view holds fewer nodes than its persistent owner,
          // meaning some nodes are hidden.
          if (viewGraph.Nodes.Count < viewGraph.PersistentOwner.Nodes.Count)
            viewGraph.AddPathEdges();
        }
      }
    }
 
    private static void ProcessTransitiveEdge(IDiagramGraphEdge diagramGraphEdge)
    {
      var edge = diagramGraphEdge as IProjectModelEdge;
      if (edge != null)
        edge.Type = DependencyType.Transitive;
    }
 
    private static bool ShouldProcessEdge(IDiagramGraphEdge diagramGraphEdge)
    {
      var edge = diagramGraphEdge as IProjectModelEdge;
      if (edge == null)
        return false;
      return true;
    }
 
    public void WriteToXml(FileSystemPath path, IArchitecturePersistentGraph persistentGraph)
    {
      throw new NotImplementedException();
    }
  }
}
