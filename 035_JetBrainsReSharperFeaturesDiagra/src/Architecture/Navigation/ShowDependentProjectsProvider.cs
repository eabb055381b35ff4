/*
 * Context navigation provider that adds "Show Dependent Projects" for a selection of projects or
 * solution folders. GetSearchesExecution gathers the selected projects into a set and returns an
 * action, or null when nothing is usable. The action checks those projects and their dependents on
 * the current architecture diagram. If no diagram is open, it builds a graph from the solution,
 * opens it, and queues the check for three seconds later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.Feature.Services.ActionsMenu;
using JetBrains.ReSharper.Feature.Services.Navigation;
using JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation;
using JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Navigation
{
  [ContextNavigationProvider]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class ShowDependentProjectsProvider : IFindUsagesProvider
  {
    public IEnumerable<ContextNavigation> CreateWorkflow(IDataContext dataContext)
    {
      var solution = dataContext.GetData(ProjectModelDataConstants.SOLUTION);
      var host = DefaultNavigationExecutionHost.GetInstance(solution);
      // A null execution means the selection gave no projects, so no menu entry is yielded.
      var execution = GetSearchesExecution(dataContext, host);
      if (execution != null)
      {
        yield return new ContextNavigation("&Show Dependent Projects", null, NavigationActionGroup.Blessed, execution);
      }
    }
    /// <summary>
    /// Returns null when there is no solution, no selected project-model elements, any selected
    /// element that is not a project, or no collected projects. Otherwise it returns a deferred
    /// action over the collected list.
    /// </summary>
    public Action GetSearchesExecution(IDataContext dataContext, INavigationExecutionHost host)
    {
      var solution = dataContext.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null)
        return null;

      var projectModelElements = dataContext.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projectModelElements == null)
        return null;

      var targets = new JetHashSet<IProject>();
      // Collect all the projects which we should show on the diagram
      // For solution folders, take all the projects inside
      foreach (var item in projectModelElements)
      {
        var project = item as IProject;
        // One non-project element anywhere in the selection cancels the whole command; it is not
        // simply skipped.
        if (project == null)
          return null;

        // Projects that pass IsProjectFromUserView are added directly.
        if (project.IsProjectFromUserView())
        {
          targets.Add(project);
        }

        // A solution folder adds every project inside it. For example, a folder with two projects
        // plus one separately selected project yields three targets. The hash set drops a project
        // reached both directly and through its folder.
        if (project.ProjectProperties.ProjectKind == ProjectKind.SOLUTION_FOLDER)
        {
          var allProjects = solution.GetAllProjectsInside(new[] { project });
          targets.AddRange(allProjects);
        }
      }

      // The list is built now and captured by the returned action, so later selection changes do
      // not affect it.
      var list = targets.AsList();
      if (list.IsEmpty())
        return null;
      // A null descriptor means the command was not run from an architecture diagram. The action
      // then opens a new diagram.
      var descriptor = dataContext.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      return () => ShowDependentProjectsOnDiagram(descriptor, list, solution);
    }

    private void ShowDependentProjectsOnDiagram(ArchitectureGraphDescriptor descriptor, IEnumerable<IProject> targets, ISolution solution)
    {
      // This list is shared between OpenFromSolution and the deferred check.
      var selectedProjects = targets.ToList();

      // In case there is psi analysis descriptor, there is graph and it is already loaded
      if (descriptor != null)
      {
        descriptor.CheckTheseAndDependent(selectedProjects);
        return;
      }

      // In case none of these are opened, we need to load it first and than check the projects
      var archGraphManager = solution.GetComponent<ArchitectureGraphManager>();
      var graph = archGraphManager.BuildFromSolution(solution);
      // If the graph cannot be built, the failure is logged and no diagram is opened.
      if (graph == null)
      {
        Logger.LogError("Cannot build persistent graph from solution");
        return;
      }
      var archGraphViewer = solution.GetComponent<ArchitectureGraphViewer>();
      var newDescriptor = archGraphViewer.OpenFromSolution(graph, solution, selectedProjects);
      // The check is delayed three seconds on the shell locks and scoped to the solution lifetime,
      // rather than run right after the diagram opens.
      Shell.Instance.Locks.QueueAt(solution.GetLifetime(), "QueueCheckDependent", TimeSpan.FromSeconds(3), () =>
      {
        newDescriptor.CheckTheseAndDependent(selectedProjects);
      });
    }
  }
}
