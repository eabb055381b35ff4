/*
 * Shell component that opens architecture diagrams as persistable document tabs. Both opening
 * paths build a yFiles wrapper around a view graph and wrap it in an ArchitectureGraphDescriptor.
 * They then put its control into a new ArchitectureGrid and register a persistable view under a
 * generated moniker. OpenFromSolution also adds the toolbox panel and publishes the toolbox and
 * graph descriptors to the data context, where actions such as ShowThisAndReferencedProjectsAction
 * look them up. It also ties the descriptor lifetime to the tab window. The protected virtual
 * members let a subclass replace how the wrapper, descriptor and tab are created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.PersistableDocument;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.Application;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.IDE;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Toolbox;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Extensions;
using JetBrains.Util;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.UI.DataContext;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture
{
  [ShellComponent]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class ArchitectureGraphViewer
  {
    /// <summary>
    /// Static, so shared by every instance: the first moniker built from a solution name gets no
    /// suffix and later ones get _1, _2 and so on, keeping tabs distinct.
    /// </summary>
    private static int myMonikersCount = 0;

    public static readonly DataConstant<ArchitectureToolboxDescriptor> ArchitectureToolboxDescriptor = new DataConstant<ArchitectureToolboxDescriptor>("ArchitectureToolBoxDescriptor");
    public static readonly DataConstant<ArchitectureGraphDescriptor> ArchitectureGraphDescriptor = new DataConstant<ArchitectureGraphDescriptor>("ArchitectureGraphDescriptor");
    private const string ToolMoniker = "Architecture view for";

    private readonly IActionBarManager myActionBarManager;
    private readonly ISettingsStore mySettingsStore;

    public ArchitectureGraphViewer(IActionBarManager actionBarManager, ISettingsStore settingsStore)
    {
      myActionBarManager = actionBarManager;
      mySettingsStore = settingsStore;
    }

    /// <summary>
    /// Opens a solution-less view over a SimpleWrapperView; its lifetime hangs off the eternal
    /// lifetime, so nothing in this method ends it.
    /// </summary>
    public virtual void Open([NotNull] IArchitecturePersistentGraph persistentGraph)
    {
      var definition = Lifetime.Define(EternalLifetime.Instance, "ArchitectureGraphDescriptor");

      var yFilesGraphWrapperBase = CreateArchitectureWrapper(new SimpleWrapperView(persistentGraph), definition.Lifetime, null);

      var actionManager = Shell.Instance.GetComponent<IActionManager>();

      var descriptor = CreateGraphDescriptor(null, persistentGraph, actionManager, yFilesGraphWrapperBase, definition);

      var gridControl = new ArchitectureGrid();

      // No toolbox is added on this path, so the toolbox column is collapsed to zero width.
      gridControl.Toolbox.Width = 0;
      gridControl.GraphControlContainer.Children.Add(descriptor.YFilesControl);

      // An empty project list with no solution sends CreateMoniker down its random-name branch.
      var moniker = CreateMoniker(EmptyList<IProject>.InstanceList);

      var persistableView = Shell.Instance.GetComponent<PersistableViewManager>().CreatePersistableView(definition, new PersistableDocument(moniker), gridControl);
      persistableView.Open();
    }

    public virtual ArchitectureGraphDescriptor OpenFromSolution([NotNull] IArchitecturePersistentGraph persistentGraph, [NotNull] ISolution solution, [NotNull] List<IProject> selectedProjects)
    {
      // Nested in the solution lifetime, so closing the solution ends the descriptor; closing the
      // tab ends it too (see OpenTabView).
      var definition = Lifetime.Define(solution.GetLifetime(), "ArchitectureGraphDescriptor");

      var yFilesGraphWrapperBase = CreateArchitectureWrapper(new ArchitectureViewModelGraph(solution, persistentGraph, true, false), solution.GetLifetime(), solution);

      var actionManager = Shell.Instance.GetComponent<IActionManager>();

      var descriptor = CreateGraphDescriptor(solution, persistentGraph, actionManager, yFilesGraphWrapperBase, definition);

      var gridControl = new ArchitectureGrid();

      var toolBoxView = new ArchitectureToolBoxPanelWPF(descriptor.ToolboxDescriptor, solution.GetLifetime(), Shell.Instance.GetComponent<IUIApplication>(), Shell.Instance.GetComponent<IActionBarManager>());
      var eitherToolBox = new EitherControl(toolBoxView);
      gridControl.Toolbox.Children.Add(eitherToolBox);

      gridControl.GraphControlContainer.Children.Add(yFilesGraphWrapperBase.WindowControl);
      // When the solution lifetime ends, the graph container is emptied so the grid no longer
      // holds the graph control.
      solution.GetLifetime().AddAction(() => gridControl.GraphControlContainer.Children.Clear());

      // These two handlers expose the toolbox descriptor and this graph descriptor to data-context
      // lookups from inside the grid while the descriptor lifetime lasts; the second is read under
      // DefaultPlatformGraphViewer.DiagramDescriptor by ShowThisAndReferencedProjectsAction.
      gridControl.PushHandler(definition.Lifetime, GetDataRulesEventArgs.GetDataRulesEvent, new GetDataRulesEventArgs.GetDataRulesEventHandler((sender, args) =>
        args.DataRules.AddRule("ArchitectureToolBoxDescriptor", ArchitectureToolboxDescriptor, dataContext => descriptor.ToolboxDescriptor)));

      gridControl.PushHandler(definition.Lifetime, GetDataRulesEventArgs.GetDataRulesEvent, new GetDataRulesEventArgs.GetDataRulesEventHandler((sender, args) =>
        args.DataRules.AddRule("ArchitectureGraphDescriptor", DefaultPlatformGraphViewer.DiagramDescriptor, dataContext => descriptor)));

      OpenTabView(solution, selectedProjects, descriptor, gridControl, toolBoxView, definition);

      return descriptor;
    }

    protected virtual void OpenTabView(ISolution solution, List<IProject> selectedProjects, ArchitectureGraphDescriptor descriptor, ArchitectureGrid gridControl, ArchitectureToolBoxPanelWPF toolBoxView, LifetimeDefinition definition)
    {
      var moniker = CreateMoniker(selectedProjects, solution);
      var persistableView = Shell.Instance.GetComponent<PersistableViewManager>().CreatePersistableView(definition, new PersistableDocument(moniker), gridControl);
      persistableView.Open();
      // Closing the window frame terminates the descriptor lifetime, which also drops the
      // data-rule handlers pushed under it.
      persistableView.WindowFrame.Closed.Advise(definition.Lifetime, definition.Terminate);

      // Checking toolbox items is deferred by 200 ms and bound to the solution lifetime; an
      // occurrence is checked only when IsSelected accepts it.
      Shell.Instance.Locks.QueueAt(solution.GetLifetime(), "QueueCheckItems", TimeSpan.FromMilliseconds(200.0), () =>
        toolBoxView.CheckItems(occurrence => IsSelected(occurrence, selectedProjects)));
    }

    /// <summary>
    /// Example: solution "Sln" with counter 0 gives "Architecture view for Sln" and the counter
    /// becomes 1; the next call gives "Architecture view for Sln_1". Without a solution the first
    /// project's solution name is used; with no project either, a random five-character name is
    /// returned and the counter is left unchanged.
    /// </summary>
    private string CreateMoniker(IEnumerable<IProject> selectedProjects, ISolution solution = null)
    {
      var firstProject = selectedProjects.FirstOrDefault();

      string monikerNameBase;

      if (solution != null)
      {
        monikerNameBase = ToolMoniker + " " + solution.Name;
      }
      else
      {
        if (firstProject != null) monikerNameBase = ToolMoniker + " " + firstProject.GetSolution().Name;
        else return ToolMoniker + " " + StringUtil.GenerateRandomName(5);
      }

      if (myMonikersCount == 0)
      {
        myMonikersCount += 1;
        return monikerNameBase;
      }

      var monikerName = monikerNameBase + "_" + myMonikersCount;
      myMonikersCount += 1;

      return monikerName;
    }

    protected virtual ArchitectureYFilesWrapper CreateArchitectureWrapper(IArcitectureViewGraph viewGraph, Lifetime lifetime, [CanBeNull] ISolution solution)
    {
      var actionBarManager = Shell.Instance.GetComponent<IActionBarManager>();
      var uiApplication = Shell.Instance.GetComponent<IUIApplication>();

      var yFilesGraphWrapperBase = new ArchitectureYFilesWrapper(viewGraph, lifetime,
        actionBarManager, uiApplication, solution, Shell.Instance.GetComponent<IMainWindowPopupWindowContext>(), Shell.Instance.GetComponent<IColorThemeManager>());

      return yFilesGraphWrapperBase;
    }

    /// <summary>
    /// Gets null as the solution when called from Open; every open solution from SolutionsManager
    /// is passed in as well.
    /// </summary>
    protected virtual ArchitectureGraphDescriptor CreateGraphDescriptor(ISolution solution, IArchitecturePersistentGraph persistentGraph,
      IActionManager actionManager, ArchitectureYFilesWrapper yFilesGraphWrapperBase, LifetimeDefinition lifetimeDefinition)
    {
      var solutionManager = Shell.Instance.GetComponent<SolutionsManager>();

      var descriptor = new ArchitectureGraphDescriptor(persistentGraph, solution, yFilesGraphWrapperBase, actionManager,
        solutionManager.Solutions, lifetimeDefinition, myActionBarManager, mySettingsStore);
      return descriptor;
    }

    /// <summary>
    /// True only for a ProjectItemOccurrence whose item is an IProject contained in the selection;
    /// any other occurrence yields false.
    /// </summary>
    private bool IsSelected(IOccurrence occurrence, ICollection<IProject> selectedProjects)
    {
      var projectOccurrence = occurrence as ProjectItemOccurrence;

      if (projectOccurrence == null)
        return false;

      var project = projectOccurrence.ProjectItem as IProject;

      if (project == null)
        return false;

      return selectedProjects.Contains(project);
    }
  }
}
