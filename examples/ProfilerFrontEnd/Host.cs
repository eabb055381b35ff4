/*
 * Hand-builds the object graph the profiler bridge runs on inside the IDE, in the order its
 * containers would build it: shell components first, then one solution and the components that
 * need it. Property initializers run before the constructor body, so shared objects such as Locks,
 * HostManager, IconHost, ActionDefs, Errors, Statistics and Snapshots already exist when the
 * constructor passes them on. Sessions, CanStart, ConfigurationManager, Launcher and Host are each
 * shared by many components. Several providers are built only for what their constructors do,
 * since nothing here keeps them. SnapshotRows reads the model's snapshot view back in display
 * order, and PrintingErrorsHandler collects failure messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Common.Util.Shell.Viewers.InstanceManager;
using JetBrains.DotTrace.Features.SnapshotComponents;
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents;
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling;
using JetBrains.DotTrace.Ide.Rider;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local;
using JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Controller;
using JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot;
using JetBrains.IDE.UI;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Profiler.ProfilingSessions.ShellComponents.Sessions;
using JetBrains.ProfilingInstance;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Features;
using JetBrains.ReSharper.Host.Features.Actions;
using JetBrains.ReSharper.Host.Features.Components;
using JetBrains.ReSharper.Host.Features.Toolset;
using JetBrains.ReSharper.Host.Platform.Icons;
using JetBrains.Rider.Model;
using JetBrains.Util;

namespace ProfilerFrontEnd
{
  /// <summary>
  /// The IDE's shell and one open solution with the profiler bridge's components, made as the IDE's containers make
  /// them: the shell's first, then the solution's, each by its constructor with the components it takes.
  /// </summary>
  public class IdeShell
  {
    public IdeShell(Lifetime lifetime, string solutionName, MonoRuntime monoRuntime = null)
    {
      Lifetime = lifetime;

      // Shell.
      Sessions = new SessionCollection(lifetime);
      CanStart = new CanStartProfiling(lifetime, Sessions);
      // HostManager and IconHost come from their initializers here. CanStart must be built first
      // because the configuration takes it.
      ConfigurationManager = new RiderActiveProfileConfiguration(new MetroAppUserModelIdHelper(HostManager), new ProfileConfigurationEditorBase(),
        CanStart, IconHost);
      SnapshotTracker = new IdeSnapshotComponentTracker(lifetime);
      DataRules = new RiderDataRuleProvider(lifetime, SnapshotTracker);
      // Errors goes in as the launcher's error handler, so any failure notice the launcher gives
      // ends up in PrintingErrorsHandler.Failures and on the console.
      Launcher = new RiderSessionLauncher(lifetime, new DotTraceSessionProfilingViewers(Sessions, new SessionsSettingsProvider(lifetime)),
        new ProfilingInstanceFactory(lifetime, HostManager), Errors, new ListOfFilesToPreventConnecting(), Locks, new CurrentSessionTrackerBuilder(),
        new ShellRdDispatcher(), ActionDefs, new ShellDataRulesProvider(lifetime, DataRules));

      // Solution.
      Solution = new JetBrains.ProjectModel.Solution(solutionName);
      // The profiler's model is not carried over the protocol here, so the solution's model has no protocol end.
      SolutionModel = new SolutionModel(lifetime, null);
      // The shell's components are registered with the solution before any solution component is
      // built. SnapshotManager is added the same way once it exists.
      foreach (var component in new object[] {IconHost, ActionDefs, ActionGroupHost, PopupMenus, Locks})
        Solution.Register(component);
      // Host wraps the solution model, and Model exposes its RdHost. Every solution component
      // below takes Host, so they must all come after this line.
      Host = new RiderDotTraceHost(SolutionModel);
      // Built only for what its constructor does; as with the other bare constructions below, no
      // reference is kept.
      new CanStartProfilingProvider(lifetime, CanStart, Host);
      new RiderProfileConfigurationManagerDependenciesProvider(lifetime, ConfigurationManager, Host);
      // monoRuntime defaults to null and is passed through unchanged to the solution toolset.
      StartProfiling = new RiderDotTraceStartProfiling(lifetime, Host, Launcher, ConfigurationManager, new RiderSolutionToolset(monoRuntime));
      UnityStartProfiling = new RiderUnityStartProfiling(lifetime, Host, Launcher, ConfigurationManager);
      new RiderDotTraceProcessesForAttach(lifetime, Host, HostManager, Launcher, ConfigurationManager);
      // Statistics and Snapshots come from their initializers. SnapshotTracker is the same tracker
      // DataRules was built on, so the manager and the data rules share it.
      SnapshotManager = new RiderDotTraceSnapshotManager(lifetime, new RemoteInstancesManager(), Statistics, Snapshots, Solution, Host, SnapshotTracker);
      Solution.Register(SnapshotManager);
      new SessionLauncherSolutionDependenciesProvider(lifetime, Launcher, Host, SnapshotManager);
      SolutionDataRules = new SolutionDataRulesProvider(lifetime, DataRules, new RiderDotTraceActionsSender(ActionDefs, ActionGroupHost, IconHost));
      SolutionSessions = new SolutionSessionsProvider(lifetime, Sessions);
      SnapshotList = new RiderDotTraceSnapshotListProvider(lifetime, Host, Settings, Sessions, SolutionSessions, IconHost, ActionDefs,
        SolutionDataRules, Locks);
      // Remover deletes through SnapshotManager, so it must be built after it.
      Remover = new SessionRemover(SnapshotManager);
    }

    public Lifetime Lifetime { get; }
    public ShellLocks Locks { get; } = new ShellLocks();
    public HostManager HostManager { get; } = new HostManager();
    public IconHost IconHost { get; } = new IconHost();
    public ActionDefs ActionDefs { get; } = new ActionDefs();
    public RiderActionGroupHost ActionGroupHost { get; } = new RiderActionGroupHost();
    public JetPopupMenus PopupMenus { get; } = new JetPopupMenus();
    public PrintingErrorsHandler Errors { get; } = new PrintingErrorsHandler();
    public SessionCollection Sessions { get; }
    public CanStartProfiling CanStart { get; }
    public RiderActiveProfileConfiguration ConfigurationManager { get; }
    public IdeSnapshotComponentTracker SnapshotTracker { get; }
    public RiderDataRuleProvider DataRules { get; }
    public RiderSessionLauncher Launcher { get; }

    public SolutionModel SolutionModel { get; }
    public JetBrains.ProjectModel.Solution Solution { get; }
    public RiderDotTraceHost Host { get; }
    /// <summary>
    /// Not stored: each read goes through Host to its current RdHost.
    /// </summary>
    public DotTraceHost Model => Host.RdHost;
    public RiderDotTraceStartProfiling StartProfiling { get; }
    public RiderUnityStartProfiling UnityStartProfiling { get; }
    public SnapshotStatistics Statistics { get; } = new SnapshotStatistics();
    /// <summary>
    /// The builder is given the assembly that holds RiderSessionLauncher.
    /// </summary>
    public SnapshotComponentContainerBuilder Snapshots { get; } = new SnapshotComponentContainerBuilder(typeof(RiderSessionLauncher).Assembly);
    public RiderDotTraceSnapshotManager SnapshotManager { get; }
    public SolutionDataRulesProvider SolutionDataRules { get; }
    public IdeIntegrationSolutionSettingsProvider Settings { get; } = new IdeIntegrationSolutionSettingsProvider();
    public SolutionSessionsProvider SolutionSessions { get; }
    public RiderDotTraceSnapshotListProvider SnapshotList { get; }
    public SessionRemover Remover { get; }

    /// <summary>The front end's data context for the selected items of a control: the data the data rules give, and the solution's components.</summary>
    public IDataContext DataContext(string enclosingControlId, params string[] selectedIds) =>
      new RulesDataContext(DataRules.GetDataRules(new BeControlConstant(selectedIds.ToList(), enclosingControlId)), Solution);

    /// <summary>The snapshot list's rows, in the order the front end shows them.</summary>
    public IReadOnlyList<DotTraceSnapshotListItem> SnapshotRows
    {
      get
      {
        var view = Model.SnapshotsView.Value;
        // ViewToModelMap lists, in display order, the index into Items of each shown row; when it
        // is null, every item is shown in its own order. For example, with Items [a, b, c] and the
        // map [2, 0] the rows are [c, a], and with no map they are [a, b, c]. Each read copies the
        // rows into a new list, so the caller holds the state at that moment.
        return (view.ViewToModelMap.Value ?? Enumerable.Range(0, view.Items.Count).ToList()).Select(i => view.Items[i]).ToList();
      }
    }
  }

  /// <summary>The IDE's notifications of failed profilings. Plain: it prints them.</summary>
  public class PrintingErrorsHandler : ISessionErrorsHandler
  {
    /// <summary>
    /// Every failure is appended in arrival order, and nothing here clears the list.
    /// </summary>
    public List<string> Failures { get; } = new List<string>();

    public void NoWritePermissions() => FailedProfile("No write permissions");
    public void SessionDirectoryDoesNotExist() => FailedProfile("The session's folder does not exist");
    public void MoveToStorageFailed(string originalPath) => FailedProfile("Moving the snapshot failed: " + originalPath);

    /// <summary>
    /// The three notices above all end here, so each one is both recorded and printed.
    /// </summary>
    public void FailedProfile(string message)
    {
      Failures.Add(message);
      Console.WriteLine("  profiling failed: " + message);
    }
  }
}
