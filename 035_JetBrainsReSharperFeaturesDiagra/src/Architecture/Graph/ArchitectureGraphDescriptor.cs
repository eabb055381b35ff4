/*
 * Builds an architecture diagram of a solution's projects and keeps it in step with the solution,
 * the user's toolbox choices and coupling metrics. The constructor wires three grouping events
 * (rescan, rebind, refresh) that collapse bursts of requests into one delayed call to
 * DoCalculateCoupling, DoRebindPersistentGraph or DoRefresh. mySolution follows the solution that
 * is currently open and is the shared state most methods assert on before doing work. The user
 * commands (check referenced, dependent, path or edge endpoints) queue work under a read lock.
 * They hand project lists to the toolbox descriptor, then queue a selection of the affected nodes
 * for slightly after the next refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.DataFlow;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Toolbox;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Threading;
using JetBrains.UI.DataContext;
using JetBrains.UI.Extensions;
using JetBrains.Util;
using yWorks.Canvas.Model;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Graph
{
  /// <summary>
  /// Diagram descriptor for the architecture graph. It owns the grouping events and the set of
  /// projects awaiting a coupling rescan, and it delegates checking of projects to its toolbox
  /// descriptor.
  /// </summary>
  public class ArchitectureGraphDescriptor : DiagramDescriptorBase
  {
    [NotNull] private readonly IArchitecturePersistentGraph myPersistentGraph;

    [NotNull] private readonly ArchitectureToolboxDescriptor myArchitectureToolboxDescriptor;

    /// <summary>
    /// Projects whose coupling still has to be calculated. It starts as every project in the user's
    /// view; AddProjectToRescan, ProjectRescanned and RemoveProjectToRescan change it.
    /// </summary>
    [NotNull] private readonly JetHashSet<IProject> myDirtyProjects;

    [NotNull] private readonly JetBrains.Threading.GroupingEvent myRebindEvent;

    [NotNull] private readonly JetBrains.Threading.GroupingEvent myRefreshGroupingEvent;

    [NotNull] private readonly JetBrains.Threading.GroupingEvent myRescanEvent;
    /// <summary>
    /// The three flags below only trigger a refresh when a setter sees a changed value; none of the
    /// shown code reads them.
    /// </summary>
    private bool myIncludeTransitive;

    [NotNull] private readonly ISettingsStore mySettingsStore;

    private bool myShowDiff;

    /// <summary>
    /// Set and cleared by Entered and Leaving, so it is null whenever no solution is open, even if
    /// one was passed to the constructor.
    /// </summary>
    [CanBeNull]
    private ISolution mySolution;

    private bool myShowPaths;

    /// <param name="persistentGraph">graph that should be shown</param>
    /// <param name="solution">if null then local diagram is not connected to this solution</param>
    public ArchitectureGraphDescriptor([NotNull] IArchitecturePersistentGraph persistentGraph,
      [CanBeNull] ISolution solution, ArchitectureYFilesWrapper wrapper, IActionManager actionManager,
      IViewable<ISolution> solutions, LifetimeDefinition lifetimeDefinition, IActionBarManager actionBarManager,
      ISettingsStore settingsStore)
      : base(wrapper, actionManager, lifetimeDefinition, actionBarManager, Shell.Instance.Locks)
    {
      myPersistentGraph = persistentGraph;

      // The events, coupling helper, dirty set, toolbox and settings store are created only for a
      // diagram connected to a solution.
      if (solution != null)
      {
        // Rescan and rebind wait 2 seconds and refresh waits 0.3 seconds, so repeated FireIncoming
        // calls within that window run their handler once.
        myRescanEvent = Shell.Instance.Locks.GroupingEvents[Rgc.Guarded]
          .CreateEvent(DescriptorLifetime, "Rescan", TimeSpan.FromSeconds(2), DoCalculateCoupling);
        myRebindEvent = Shell.Instance.Locks.GroupingEvents[Rgc.Guarded]
          .CreateEvent(DescriptorLifetime, "Rebind", TimeSpan.FromSeconds(2), DoRebindPersistentGraph);
        myRefreshGroupingEvent = Shell.Instance.Locks.GroupingEvents[Rgc.Guarded]
          .CreateEvent(DescriptorLifetime, "ArchitectureGraphRefresh", TimeSpan.FromSeconds(0.3), 
          DoRefresh);

        var graphControl = YFilesWrapper.GraphControl;
        // Adds a data rule on the graph control so that actions asking for project model elements
        // get them from GetProjectModelElement.
        AvalonEx.PushHandler<GetDataRulesEventArgs.GetDataRulesEventHandler>(graphControl, DescriptorLifetime,
          GetDataRulesEventArgs.GetDataRulesEvent,
          (sender, args) => DataRules.AddRule(args.DataRules, "ProjectModelElements",
            ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS, GetProjectModelElement), false);

        myCouplingHelper = new CouplingHelper(solution, DescriptorLifetime, Shell.Instance.Locks);

        myDirtyProjects = solution.GetAllProjects()
          .Where(project => project.IsProjectFromUserView())
          .ToHashSet();
        // Queues a first coupling calculation for every project just marked dirty.
        myRescanEvent.FireIncoming();

        var graphSynchronizer = solution.GetComponent<GraphSynchronizer>();
        // The bracket subscribes now and unsubscribes when the descriptor lifetime ends, so the
        // synchronizer never keeps a dead descriptor.
        DescriptorLifetime.AddBracket(() => graphSynchronizer.Subscribe(this),
          () => graphSynchronizer.UnSubscribe(this));

        myArchitectureToolboxDescriptor = new ArchitectureToolboxDescriptor(this, solution);
        // The toolbox has its own lifetime, so it is ended explicitly when this descriptor ends.
        DescriptorLifetime.AddAction(() => myArchitectureToolboxDescriptor.LifetimeDefinition.Terminate());

        mySettingsStore = settingsStore;
        myCouplingCalculationEnabled = settingsStore
          .GetValue<DiagramSettings, bool>(solution.ToDataContext(),
            s => s.CouplingCalculationTurnedOn);
      }

      // View calls Entered for the current and each later solution and Leaving when one closes;
      // this runs whether or not a solution was passed in.
      solutions.View(DescriptorLifetime, Entered, Leaving);
    }

    private void Leaving(ISolution solution)
    {
      mySolution = null;
    }

    private void Entered(ISolution solution)
    {
      mySolution = solution;
    }

    [CanBeNull]
    public ArchitectureYFilesWrapper ArchitectureYFilesWrapper
    {
      get { return YFilesWrapper as ArchitectureYFilesWrapper; }
    }

    /// <summary>Graph that is used in this descriptor.</summary>
    [NotNull]
    public IArchitecturePersistentGraph PersistentGraph
    {
      get { return myPersistentGraph; }
    }

    [NotNull]
    public IArcitectureViewGraph ViewGraph
    {
      get 
      { 
        return ArchitectureYFilesWrapper.ArchitectureViewModelGraph;
      }
    }

    /// <summary>Indicates that this descriptor is connected to solution.</summary>
    public bool IsBinded
    {
      get { return mySolution != null; }
    }

    public bool IncludeTransitive
    {
      get { return myIncludeTransitive; }
      set
      {
        if (myIncludeTransitive == value)
          return;
        myIncludeTransitive = value;
        myRefreshGroupingEvent.FireIncoming();
      }
    }

    public bool ShowDiff
    {
      get { return myShowDiff; }
      set
      {
        if (myShowDiff == value)
          return;
        myShowDiff = value;
        myRefreshGroupingEvent.FireIncoming();
      }
    }

    public bool ShowPossiblePaths
    {
      get { return myShowPaths; }
      set
      {
        if (myShowPaths == value)
          return;
        myShowPaths = value;
        myRefreshGroupingEvent.FireIncoming();
      }
    }

    /// <summary>
    /// Returns the dirty projects ordered so those currently shown in the toolbox's graph come
    /// first. With dirty {A, B, C} and only B shown, B comes first. List.Sort is not stable, so A
    /// and C may come in any order.
    /// </summary>
    [NotNull]
    internal IEnumerable<IProject> ProjectsToRescan
    {
      get
      {
        // Asserts that a solution is open, since nodes are resolved to projects against
        // mySolution.
        Assertion.AssertNotNull(mySolution, "solution");
        var openedProjects = new JetHashSet<IProject>();
        // open first rescan
        foreach (var node in myArchitectureToolboxDescriptor.GraphDescriptor.ViewGraph.Nodes)
        {
          var architectureProjectNode = node as IArchitectureProjectNode;
          if (architectureProjectNode != null)
          {
            var project =
              architectureProjectNode.GetProjectModelElement(mySolution) as IProject;
            if (project != null)
              openedProjects.Add(project);
          }
        }
        var result = myDirtyProjects.ToList();
        // The comparer returns -1 or 1 only when exactly one of the two projects is shown, and 0
        // otherwise.
        result.Sort((project, project1) =>
        {
          var project1Open = openedProjects.Contains(project1);
          var projectOpen = openedProjects.Contains(project);
          if (projectOpen && !project1Open)
            return -1;
          if (!projectOpen && project1Open)
            return 1;
          return 0;
        });
        return result;
      }
    }

    [NotNull]
    public CouplingHelper CouplingHelper
    {
      get { return myCouplingHelper; }
    }

    private bool myCouplingCalculationEnabled;
    private readonly CouplingHelper myCouplingHelper;

    /// <summary>
    /// Every set writes the value to the application-wide settings, even if it has not changed.
    /// Enabling shows metrics and queues a rescan; disabling stops the coupling helper and hides
    /// metrics.
    /// </summary>
    public bool CouplingCalculationEnabled
    {
      get { return myCouplingCalculationEnabled; }
      set
      {
        myCouplingCalculationEnabled = value;
        var contextBoundSettingsStore = mySettingsStore.BindToContextTransient(ContextRange.ApplicationWide);
        contextBoundSettingsStore.SetValue((DiagramSettings s) => s.CouplingCalculationTurnedOn, value);
        if (value)
        {
          myArchitectureToolboxDescriptor.GraphDescriptor.ArchitectureYFilesWrapper.ShowMetrics = true;
          myRescanEvent.FireIncoming();
        }
        else
        {
          myCouplingHelper.Stop();
          myArchitectureToolboxDescriptor.GraphDescriptor.ArchitectureYFilesWrapper.ShowMetrics = false;
        }
      }
    }

    /// <summary>
    /// The solution argument is not used; the rebind later works against mySolution.
    /// </summary>
    public virtual void RebindToSolution(ISolution solution)
    {
      myRebindEvent.FireIncoming();
    }

    public JetBrains.Threading.GroupingEvent RebindEvent
    {
      get { return myRebindEvent; }
    }

    public JetBrains.Threading.GroupingEvent RefreshGroupingEvent
    {
      get { return myRefreshGroupingEvent; }
    }

    public JetBrains.Threading.GroupingEvent RescanEvent
    {
      get { return myRescanEvent; }
    }

    public ArchitectureToolboxDescriptor ToolboxDescriptor
    {
      get { return myArchitectureToolboxDescriptor; }
    }

    /// <summary>
    /// Records which valid projects are shown before rebinding the persistent graph, then restores
    /// them as checked in the toolbox. Projects are collected first because the rebind may change
    /// the view graph.
    /// </summary>
    private void DoRebindPersistentGraph()
    {
      Assertion.AssertNotNull(mySolution, "can't rebind without solution");

      var checkedProjects = new List<IProject>();
      using (ReadLockCookie.Create())
      {
        foreach (var node in ViewGraph.Nodes)
        {
          var architectureProjectNode = node as IArchitectureProjectNode;
          if (architectureProjectNode != null)
          {
            var project = architectureProjectNode.GetProjectModelElement(mySolution) as IProject;
            if (project != null && project.IsValid())
              checkedProjects.Add(project);
          }
        }
        PersistentGraph.BindToCurrentSolution(mySolution);
      }
      // The restore is queued and takes its own read lock, since the first lock is released once
      // the using block ends.
      Shell.Instance.Locks.ExecuteOrQueue(DescriptorLifetime, "Restore checked state", () =>
      {
        using (ReadLockCookie.Create())
        {
          myArchitectureToolboxDescriptor.SetCheckedProjectsCore(checkedProjects, true);
        }
      });
    }

    /// <summary>
    /// Skipped while coupling calculation is disabled. Otherwise the calculation is queued against
    /// the solution's lifetime, so it is dropped if the solution closes first.
    /// </summary>
    private void DoCalculateCoupling()
    {
      Assertion.AssertNotNull(mySolution, "solution");
      if (!myCouplingCalculationEnabled)
        return;
      var codeMetricsManager = mySolution.GetComponent<CodeMetricsManager>();
      Shell.Instance.Locks.ExecuteOrQueueEx(mySolution.GetLifetime(), "RecalcCoupling", () =>
      {
        using (ReadLockCookie.Create())
        {
          codeMetricsManager.CalculateCoupling(this);
        }
      });
    }

    /// <summary>
    /// Does nothing when no solution is open. It writes the toolbox graph's persistent graph, not
    /// this descriptor's field.
    /// </summary>
    public void SaveCurrentGraph(FileSystemPath path)
    {
      if (mySolution == null)
        return;
      var graphPersistence = mySolution.GetComponent<IGraphPersistence>();
      graphPersistence.WriteToXml(path, myArchitectureToolboxDescriptor.GraphDescriptor.PersistentGraph);
    }

    internal void AddProjectToRescan(IProject project)
    {
      myDirtyProjects.Add(project);
    }

    internal void ProjectRescanned(IProject project)
    {
      myDirtyProjects.Remove(project);
    }

    private void DoRefresh()
    {
      using (ReadLockCookie.Create())
      {
      myArchitectureToolboxDescriptor.BindToUserInput();
      }
    }

    /// <summary>
    /// Unlike ProjectRescanned, this also queues a rescan after removing the project.
    /// </summary>
    internal void RemoveProjectToRescan(IProject project)
    {
      myDirtyProjects.Remove(project);
      myRescanEvent.FireIncoming();
    }

    /// <summary>
    /// Checks the given projects plus every node reachable from them over project-model edges, as
    /// AddReferencedSet finds them. It then selects that whole set.
    /// </summary>
    public void CheckTheseAndReferenced(List<IProject> projects)
    {
      Assertion.AssertNotNull(mySolution, "solution");

      Shell.Instance.Locks.ExecuteOrQueueEx(mySolution.GetLifetime(), "Check selected items", () =>
      {
        using (ReadLockCookie.Create())
        {
          var referencedSet = GetNodesFromProjects(projects);
          AddReferencedSet(referencedSet, diagramGraphEdge => diagramGraphEdge is IProjectModelEdge);
          var checkedProjects = referencedSet
            .Select(node => node.TryGetModuleFromElement(mySolution))
            .ToList();
          myArchitectureToolboxDescriptor.CheckProjects(checkedProjects, true);
          // The selection is delayed by the refresh interval plus 50 ms (0.3 s + 0.05 s = 0.35 s),
          // which is longer than the refresh event's own delay.
          Shell.Instance.Locks.QueueAt(mySolution.GetLifetime(), "SaveSelection", myRefreshGroupingEvent.Interval.Add(TimeSpan.FromMilliseconds(50)), () =>
          {
            ArchitectureYFilesWrapper.Select(referencedSet);
          });
        }
      });
    }

    /// <summary>
    /// Adds direct dependents only: nodes of the persistent graph with a project-model edge into
    /// one of the given projects' nodes. Dependents of dependents are not followed.
    /// </summary>
    public void CheckTheseAndDependent(ICollection<IProject> projects)
    {
      Assertion.AssertNotNull(mySolution, "can't invoke this without solution");

      Shell.Instance.Locks.ExecuteOrQueueEx(mySolution.GetLifetime(), "Check selected items", () =>
      {
        using (ReadLockCookie.Create())
        {
          var newNodes = GetNodesFromProjects(projects);
          var set = new JetHashSet<IDiagramGraphNode>(newNodes);
          foreach (var node in ViewGraph.PersistentOwner.Nodes)
          {
            var outcomingReferencesList = node.Outcoming
              .SelectNotNull(
                reference => reference as IProjectModelEdge != null ? reference.Target : null);
            if (!outcomingReferencesList.Intersect(newNodes).IsEmpty())
            {
              set.Add(node);
            }
          }
          // If no dependent was found, nothing is checked or selected.
          if (newNodes.Count == set.Count)
            return;
          myArchitectureToolboxDescriptor.CheckProjects(
            set.Select(node => node.TryGetModuleFromElement(mySolution))
              .ToList(), 
            true);
          // Except is lazy, so the added nodes are worked out when the queued selection runs.
          var addedNodes = set.Except(newNodes);
          Shell.Instance.Locks.QueueAt(mySolution.GetLifetime(), "SaveSelection", myRefreshGroupingEvent.Interval.Add(TimeSpan.FromMilliseconds(50)),
            () =>
            {
              myArchitectureToolboxDescriptor.GraphDescriptor.ArchitectureYFilesWrapper.Select(addedNodes);
            });
        }
      });
    }

    /// <summary>
    /// Maps projects to their nodes in the persistent graph. Projects without a node are skipped,
    /// and duplicates collapse into one entry.
    /// </summary>
    private JetHashSet<IDiagramGraphNode> GetNodesFromProjects(IEnumerable<IProject> projects)
    {
      var newNodes = new JetHashSet<IDiagramGraphNode>();
      foreach (var project in projects)
      {
        var foundNode =
          ViewGraph.PersistentOwner.TryGetGraphElement(project) as IDiagramGraphNode;
        if (foundNode != null)
          newNodes.Add(foundNode);
      }
      return newNodes;
    }

    /// <summary>
    /// Adds the projects along the path between the edge's source and target to the projects
    /// already checked, with duplicates removed, and then selects the path nodes.
    /// </summary>
    public void ShowPath(ModulesPathEdge pathReference)
    {
      Assertion.AssertNotNull(mySolution, "solution");
      // The lifetime is taken from the toolbox's solution, while projects are resolved against
      // mySolution.
      Shell.Instance.Locks.ExecuteOrQueueEx(ToolboxDescriptor.Solution.GetLifetime(), "Check selected items",
        () =>
        {
          using (ReadLockCookie.Create())
          {
            var pathNodes =
              ProjectModelGraphUtils.GetPath(pathReference.Source, pathReference.Target,
                myArchitectureToolboxDescriptor.GraphDescriptor.ViewGraph);
            var checkedProjects =
              pathNodes
                .SelectNotNull(
                  node => (node as IProjectModelNode)?.GetProjectModelElement(mySolution) as
                      IProject)
                .ToList();
            // Keeping the current checks means showing a path only adds projects and never hides
            // one.
            checkedProjects.AddRange(myArchitectureToolboxDescriptor.GetCheckedProjects());
            var checkedProjectsList = checkedProjects.Distinct().AsList();
            myArchitectureToolboxDescriptor.CheckProjects(checkedProjectsList, true);
            Shell.Instance.Locks.QueueAt(mySolution.GetLifetime(), "SaveSelection", myRefreshGroupingEvent.Interval.Add(TimeSpan.FromMilliseconds(50)),
              () =>
              {
                ArchitectureYFilesWrapper.Select(pathNodes);
              });
          }
        });
    }

    /// <summary>
    /// Checks just the projects at both ends of the selected edges. Unlike ShowPath, the projects
    /// already checked are not added to the list.
    /// </summary>
    public void ShowOnlySourcesAndTargetsOfSelectedEdges([NotNull] ISolution solution)
    {
      // Only selected edges are taken; selected nodes are skipped here.
      var convertedEdges =
        ArchitectureYFilesWrapper.GetSelectedElements().OfType<IDiagramGraphEdge>();

      var elementsToRemain = new JetHashSet<IProject>();
      foreach (var edge in convertedEdges)
      {
        var sourceProject = edge.Source as IArchitectureProjectNode;
        if (sourceProject != null)
        {
          var project = sourceProject.GetElement(solution) as IProject;
          // A project node at the source end must resolve to a project, while a target that does
          // not resolve is skipped.
          Assertion.AssertNotNull(project, "project");
          elementsToRemain.Add(project);
        }
        var targetProject = edge.Target as IArchitectureProjectNode;
        if (targetProject != null)
        {
          var project = targetProject.GetElement(solution) as IProject;
          if (project != null)
            elementsToRemain.Add(project);
        }
      }

      // The endpoint projects are gathered outside any lock; only the check call is queued.
      Shell.Instance.Locks.ExecuteOrQueueEx(ToolboxDescriptor.Solution.GetLifetime(),
        "Check only sources and targets", () =>
        {
          myArchitectureToolboxDescriptor.CheckProjects(elementsToRemain.ToList(), true);
        });
    }

    /// <summary>
    /// Adds the projects referenced from the given ones while keeping every node already shown.
    /// Only the newly reached nodes are selected afterwards.
    /// </summary>
    public void AddReferencedSaveCurrent(ICollection<IProject> projects)
    {
      Assertion.AssertNotNull(mySolution, "solution");
      Shell.Instance.Locks.ExecuteOrQueueEx(mySolution.GetLifetime(), "Check selected items", () =>
      {
        using (ReadLockCookie.Create())
        {
          var newNodes = GetNodesFromProjects(projects);
          // A copy is taken before AddReferencedSet grows newNodes, so the Except keeps just the
          // nodes that expansion added.
          var initialNodes = newNodes.ToList();
          AddReferencedSet(newNodes, diagramGraphEdge => diagramGraphEdge is IProjectModelEdge);
          var addedNodes = newNodes.Except(initialNodes).ToList();
          var currentNodes = ViewGraph.Nodes;
          // Current view nodes join the set after addedNodes is fixed, so they are checked again
          // but not selected.
          newNodes.AddRange(currentNodes);
          var checkedProjects = newNodes
            .Select(node => node.TryGetModuleFromElement(mySolution))
            .ToList();
          myArchitectureToolboxDescriptor.CheckProjects(checkedProjects, true);

          Shell.Instance.Locks.QueueAt(mySolution.GetLifetime(), "SaveSelection", myRefreshGroupingEvent.Interval.Add(TimeSpan.FromMilliseconds(50)), 
            () =>
            {
              ArchitectureYFilesWrapper.Select(addedNodes);
            });
        }
      });
    }

    /// <summary>
    /// Same as AddReferencedSaveCurrent but for direct dependents. With start node P and Q linking
    /// to P, Q is checked and selected, while P and the current nodes are only checked.
    /// </summary>
    public void AddDependentSaveCurrent(List<IProject> projects)
    {
      Assertion.AssertNotNull(mySolution, "can't invoke this without solution");
      Shell.Instance.Locks.ExecuteOrQueueEx(mySolution.GetLifetime(), "Check selected items", () =>
      {
        using (ReadLockCookie.Create())
        {
          var newNodes = GetNodesFromProjects(projects);
          // set stays a copy of the start nodes. Dependents are tested against it, so nodes added
          // during the loop do not pull in their own dependents.
          var set = new JetHashSet<IDiagramGraphNode>(newNodes);
          foreach (var node in ViewGraph.PersistentOwner.Nodes)
          {
            var outRequestModels = node.Outcoming.OfType<IProjectModelEdge>()
              .SelectNotNull(reference => reference.Target);
            if (!outRequestModels.Intersect(set).IsEmpty())
            {
              newNodes.Add(node);
            }
          }
          var addedNodes = newNodes.Except(set).ToList();
          var currentNodes = ViewGraph.Nodes;
          newNodes.AddRange(currentNodes);
          var checkedProjects = newNodes
            .Select(node => node.TryGetModuleFromElement(mySolution))
            .ToList();
          myArchitectureToolboxDescriptor.CheckProjects(checkedProjects, true);

          Shell.Instance.Locks.QueueAt(mySolution.GetLifetime(), "SaveSelection", myRefreshGroupingEvent.Interval.Add(TimeSpan.FromMilliseconds(50)), 
            () =>
            {
              myArchitectureToolboxDescriptor.GraphDescriptor.ArchitectureYFilesWrapper.Select(addedNodes);
            });
        }
      });
    }

    /// <summary>
    /// Names the action group that supplies this diagram's toolbar.
    /// </summary>
    protected override string GetActionGroupName()
    {
      return "ArchitectureGraphToolbar";
    }

    /// <summary>
    /// Returns null when no solution is open. Elements already in the data context win; otherwise
    /// the selected diagram items whose tags resolve to project model elements are returned, which
    /// may be an empty array.
    /// </summary>
    protected IProjectModelElement[] GetProjectModelElement(IDataContext dataContext)
    {
      if (mySolution == null)
        return null;
      var elements = dataContext.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (elements != null)
        return elements;
      var result = new List<IProjectModelElement>();
      foreach (IModelItem item in YFilesWrapper.Selection)
      {
        var graphElement = item.Tag as IProjectModelGraphElement;
        if (graphElement != null)
        {
          var element = graphElement.GetProjectModelElement(mySolution);
          if (element != null)
            result.Add(element);
        }
      }
      return result.ToArray();
    }
  }
}
