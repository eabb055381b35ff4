/*
 * Keeps an architecture graph whose project-model nodes and edges are indexed by solution
 * identifier, so a stored graph can be matched back to a solution. AddNode, AddEdge and the
 * removal methods keep that index in step with the node and edge sets. BindToCurrentSolution walks
 * the solution's user-visible projects, rebinds the elements it already knows and creates the
 * missing ones. It then marks every project-model node and edge as new, alive or removed, records
 * the changes in a GraphDiff and raises HasDiff.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Build;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using JetBrains.Util;


namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph
{
  public class ArchitecturePersistentGraph : DiagramGraphBase, IArchitecturePersistentGraph
  {
    private readonly GraphDiff myDiff;
    private bool myHasDiff;
    private ISolution mySolution;

    public ArchitecturePersistentGraph([CanBeNull]ISolution solution)
    {
      myDiff = new GraphDiff();
      mySolution = solution;
    }

    public ArchitecturePersistentGraph() : this(null)
    {
    }

    /// <summary>
    /// Maps a solution identifier (persistent ID) to its graph element, and nodes and project-model
    /// edges share this one map.
    /// </summary>
    protected readonly Dictionary<string, IProjectModelGraphElement> BindingMap = new Dictionary<string, IProjectModelGraphElement>();

    public IProjectModelGraphElement TryGetGraphElement(IProjectElement element)
    {
      // Requires a bound solution, and an element with no solution gives null without a lookup.
      Assertion.Assert(IsBinded, "Can't get by project module element in unbinded state");

      if (element.GetSolution() == null) return null;

      IProjectModelGraphElement value;
      BindingMap.TryGetValue(element.GetPersistentID(), out value);

      return value;
    }

    /// <summary>
    /// Same lookup by identifier, without the bound-state assertion.
    /// </summary>
    public IProjectModelGraphElement TryGetGraphElement(string persistentId)
    {
      IProjectModelGraphElement value;
      BindingMap.TryGetValue(persistentId, out value);

      return value;
    }

    public override void AddNode(IDiagramGraphNode node)
    {
      var graphElement = node as IProjectModelNode;

      if (graphElement == null)
        return;

      // On first add the node's edge lists are emptied, so edges only reappear through AddEdge,
      // and Dictionary.Add throws if another element already holds the same identifier.
      if (!myNodes.Contains(graphElement))
      {
        myNodes.Add(graphElement);
        graphElement.Incoming.Clear();
        graphElement.Outcoming.Clear();
        BindingMap.Add(graphElement.SolutionIdentifier, graphElement);
      }
    }

    public override void AddEdge(IDiagramGraphEdge edge)
    {
      if (!myEdges.Contains(edge))
      {
        // The edge is added to the source's outgoing list and, when a target exists, to its
        // incoming list, and only project-model edges enter the binding map.
        edge.Source.Outcoming.Add(edge);
        if (edge.Target != null)
          edge.Target.Incoming.Add(edge);
        myEdges.Add(edge);

        var graphElement = edge as IProjectModelEdge;
        if (graphElement == null)
          return;

        BindingMap.Add(graphElement.SolutionIdentifier, graphElement);
      }
    }

    public override bool RemoveNode([NotNull] IDiagramGraphNode node)
    {
      if (!myNodes.Contains(node))
        return false;

      var graphElement = node as IProjectModelNode;
      if (graphElement == null)
        return false;

      // Each edge touching the node is detached from its other end and dropped from the edge set
      // and the map before the node itself is removed.
      foreach (var outEdge in node.Outcoming)
      {
        if (outEdge.Target != null)
          outEdge.Target.RemoveEdge(outEdge);
        myEdges.Remove(outEdge);

        var outProjectModelEdge = outEdge as IProjectModelEdge;
        if (outProjectModelEdge != null)
          BindingMap.Remove(outProjectModelEdge.SolutionIdentifier);
      }

      // ToArray takes a snapshot, so changes to Incoming while the loop runs do not disturb the
      // iteration.
      foreach (var inEdge in node.Incoming.ToArray())
      {
        inEdge.Source.RemoveEdge(inEdge);
        myEdges.Remove(inEdge);

        var projectModelEdge = inEdge as IProjectModelEdge;
        if (projectModelEdge != null)
          BindingMap.Remove(projectModelEdge.SolutionIdentifier);
      }

      BindingMap.Remove(graphElement.SolutionIdentifier);

      return myNodes.Remove(node);
    }

    public override bool RemoveEdge([NotNull] IDiagramGraphEdge edge)
    {
      // A project-model edge is unmapped and typed REMOVED, while any other edge is still removed
      // by the base class but false is returned.
      if (!base.RemoveEdge(edge))
        return false;

      var graphElement = edge as IProjectModelEdge;
      if (graphElement != null)
      {
        BindingMap.Remove(graphElement.SolutionIdentifier);
        graphElement.Type = DependencyType.REMOVED;
        return true;
      }

      return false;
    }

    public GraphDiff DiffToCurrentSolution
    {
      get { return myDiff; }
    }

    public void BindToCurrentSolution(ISolution solution)
    {
      // Set first because TryGetGraphElement, called from the traversal callbacks, asserts that
      // the graph is bound.
      mySolution = solution;
      // Shared across all projects so that a module reachable from several projects is handled
      // only once.
      var visitedModules = new JetHashSet<IModule>();
      myDiff.Clear();

      var builder = solution.GetComponent<IArchitectureElementBuilder>();
        
      //dfs for solution
      using (ReadLockCookie.Create())
      {

        var nodes = solution.GetAllProjects().Where(project => ProjectUtil.IsProjectFromUserView(project));

        foreach (var project in nodes)
        {
          ProjectModelGraphUtils.SolutionDfs(project, this, 
            solution.GetComponent<OutputAssemblies>(), 
            // ReSharper disable once ImplicitlyCapturedClosure
            module =>
          {
            // Returns false for an already visited module or one that yields no node, and true for
            // a rebound or newly created one, and SolutionDfs receives that answer.
            if(visitedModules.Contains(module))
              return false;
            visitedModules.Add(module);

            var graphElement = this.TryGetGraphElement(module);
            if (graphElement != null)
            {
              //old element in cache, update its reference
              graphElement.Bind(module);
              return true;
            }
            // Only regular and web-site projects produce a node here, so other modules give null
            // and are reported with false.
            var createdElement = this.CreateGraphElement(module, builder) as IProjectModelNode;
            if (createdElement == null)
              return false;

            createdElement.Kind = ElementKind.NEW;
            myDiff.NewElements.Add(createdElement);
            return true;
          }, 
          // ReSharper disable once ImplicitlyCapturedClosure
          (reference, target) =>
          {
            // References follow the same pattern: rebind if cached, otherwise create the edge
            // using the target project that SolutionDfs supplied.
            var graphElement = this.TryGetGraphElement(reference);
            if(graphElement != null)
            {
              //old element in cache, update its reference
              graphElement.Bind(reference);
              return;
            }
            var createdElement = this.CreateEdgeFromProjectModel(reference, builder, target) as IProjectModelEdge;
            if (createdElement != null)
            {
              createdElement.Kind = ElementKind.NEW;
              myDiff.NewElements.Add(createdElement);
            }
          });
        }
      }

      //for all elements that are not relevant anymore
      foreach (var node in Nodes.OfType<IProjectModelNode>())
      {
        // A node whose identifier no longer resolves is invalidated and queued for removal, while
        // one that resolves stays NEW if it was created in this pass and becomes ALIVE otherwise.
        var element = solution.FindElementByPersistentID(node.SolutionIdentifier);
        if (element == null)
        {
          node.IsValid = false;
          node.Kind = ElementKind.REMOVED;
          myDiff.ElementsToRemove.Add(node);
        }
        else
        {
          node.Kind = myDiff.NewElements.Contains(node) ? ElementKind.NEW : ElementKind.ALIVE;
          node.IsValid = true;
        }

      }

      foreach (var edge in Edges.OfType<IProjectModelEdge>())
      {
        var element = solution.FindElementByPersistentID(edge.SolutionIdentifier) as IProjectToModuleReference;
        // Edges must also resolve to a module reference that reports itself valid.
        if (element == null || !element.IsValid() )
        {
          edge.IsValid = false;
          edge.Kind = ElementKind.REMOVED;
          myDiff.ElementsToRemove.Add(edge);
        }
        else
        {
          edge.Kind = myDiff.NewElements.Contains(edge) ? ElementKind.NEW : ElementKind.ALIVE;
          edge.IsValid = true;
        }
      }

      // With no NEW or REMOVED element the method returns without touching HasDiff, so a value set
      // by an earlier bind remains.
      if (
        !Edges.OfType<IProjectModelEdge>()
          .Any(edge => edge.Kind == ElementKind.NEW || edge.Kind == ElementKind.REMOVED))
      {
        if (!Nodes.OfType<IProjectModelNode>()
          .Any(edge => edge.Kind == ElementKind.NEW || edge.Kind == ElementKind.REMOVED))
        {
          return;
        }     
      }

      HasDiff = true;
    }

    public bool IsBinded
    {
      get { return mySolution != null; }
    }

    public bool HasDiff
    {
      get { return myHasDiff; }
      internal set { myHasDiff = value; }
    }
  }
}
