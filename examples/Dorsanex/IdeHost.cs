using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.Components;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DocumentManagers;
using JetBrains.DORSANEX.Ide.Rider.SolutionComponents;
using JetBrains.IDE.StackTrace;
using JetBrains.IDE.UI;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.ReSharper.Psi;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.TextControl.TextControlsManagement;
using JetBrains.Util;
using Solution = JetBrains.ProjectModel.Solution;

namespace Dorsanex.Example
{
  /// <summary>
  /// The IDE's part: a solution with the components the analysis takes from it, the application's settings,
  /// and the two ends of the front end's protocol (the back end serves it, the front end connects). The
  /// solution's entry point of part 026 is created as the IDE creates its solution components; the front
  /// end's side drives it through the model.
  /// </summary>
  public sealed class IdeHost : IDisposable
  {
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

    private readonly LifetimeDefinition myDefinition = new LifetimeDefinition();
    private readonly IScheduler myBackEndScheduler;

    public IdeHost()
    {
      CollectorHost.Install();
      var lifetime = myDefinition.Lifetime;
      myBackEndScheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("IDE back end"), "IDE back end");
      var wire = new Server(lifetime, myBackEndScheduler);
      var backEnd = new Protocol("IDE back end", new Serializers(), new Identities(IdKind.Server), myBackEndScheduler, wire, lifetime);
      var frontEndScheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("IDE front end"), "IDE front end");
      var frontEnd = new Protocol("IDE front end", new Serializers(), new Identities(IdKind.Client), frontEndScheduler,
        new Client(lifetime, frontEndScheduler, wire.Port), lifetime);

      var solutionModel = new SolutionModel(lifetime, backEnd);
      Solution = new Solution("Workload");
      foreach (var component in new object[]
               {
                 Solution, solutionModel, new ShellLocks(), Clipboard, Thresholds, new ActionGroupHost(), new ActionDefs(),
                 new BeControlsDataRuleProvider(Solution), new IconHostBase(), new DocumentManager(new JetBrains.Application.changes.ChangeManager()), new DocumentMarkupManager(),
                 new TextControlManager(), new StackTracePathResolverCache(), Settings, new DocumentChecksumsCache(),
                 new AsyncCommitService(), new PsiServices()
               })
        Solution.Register(component);

      BackEnd = solutionModel.GetCurrentSolution().GetDorsanexModel();
      FrontEnd = new SolutionModel(lifetime, frontEnd).GetCurrentSolution().GetDorsanexModel();
      EntryPoint = new RiderDorsanexEntryPoint(lifetime, Solution, Settings);
    }

    public Lifetime Lifetime => myDefinition.Lifetime;
    public Solution Solution { get; }
    public SettingsStore Settings { get; } = new SettingsStore();
    public Clipboard Clipboard { get; } = new Clipboard();
    public ThresholdSettings Thresholds { get; } = new ThresholdSettings();
    public RiderDorsanexEntryPoint EntryPoint { get; }

    /// <summary>The model as the back end sees it; its tabs hold the back end's controls.</summary>
    public DorsanexModel BackEnd { get; }

    /// <summary>The model as the front end sees it, across the protocol.</summary>
    public DorsanexModel FrontEnd { get; }

    /// <summary>
    /// What the front end's switch does: asks the back end to switch the analysis, and waits until it is and
    /// the status bar shows it.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
      var before = FrontEnd.StatusBarState.Value;
      FrontEnd.SetEnabled.Fire(enabled);
      WaitFor(FrontEnd.Enabled, value => value == enabled, "the analysis was not switched");
      // The back end builds or drops the analysis in the same turn in which it tells.
      var handled = new ManualResetEventSlim();
      myBackEndScheduler.Queue(handled.Set);
      handled.Wait(Timeout);
      WaitFor(FrontEnd.StatusBarState, state => state != before, "the status bar did not change");
    }

    /// <summary>
    /// What the front end does before it launches a run in the build configuration.
    /// </summary>
    public PrepareForRunResult PrepareForRun(string buildConfiguration) =>
      FrontEnd.PrepareForRun.Sync(new PrepareForRunRequest(buildConfiguration), Timeout);

    /// <summary>
    /// The status bar's state once it has shown a state the condition accepts, the analysis is ready and
    /// nothing has changed for two seconds (the shown issues are filtered in batches, a second apart).
    /// </summary>
    public StatusBarState WaitForAnalysis(Func<StatusBarState, bool> seen)
    {
      var states = new List<StatusBarState>();
      var changed = new AutoResetEvent(false);
      using (var definition = Lifetime.CreateNested())
      {
        FrontEnd.StatusBarState.Advise(definition.Lifetime, state =>
        {
          lock (states) states.Add(state);
          changed.Set();
        });
        var deadline = DateTime.Now + Timeout;
        while (DateTime.Now < deadline)
        {
          if (changed.WaitOne(TimeSpan.FromSeconds(2)))
            continue;
          lock (states)
            if (states.Exists(state => seen(state)) && states[states.Count - 1].Icons.Count == 1)
              return states[states.Count - 1];
        }
      }

      throw new TimeoutException("the analysis did not finish");
    }

    /// <summary>
    /// The status bar's state once the run's analysis, in progress now, is ready.
    /// </summary>
    public StatusBarState WaitForAnalysis() => WaitForAnalysis(state => state.Icons.Count > 1);

    /// <summary>
    /// The controls of a tab of the tool window, the tab's own first.
    /// </summary>
    public static IEnumerable<BeControl> Controls(BeControl control) => new[] {control}.Concat(Children(control).SelectMany(Controls));

    private static IEnumerable<BeControl> Children(BeControl control)
    {
      switch (control)
      {
        case BeGrid grid: return grid.Elements.Select(element => element.Control);
        case BeToolbar toolbar: return new BeControl[] {toolbar.Content}.Concat(toolbar.ToolbarItems);
        case BeSpanGrid spanGrid: return spanGrid.Rows.SelectMany(row => row);
        default: return Enumerable.Empty<BeControl>();
      }
    }

    public static T Find<T>(BeControl tab) where T : BeControl => Controls(tab).OfType<T>().First();

    /// <summary>
    /// The spinner of an issue type's threshold in the thresholds tab.
    /// </summary>
    public BeSpinner ThresholdSpinner(IssueType issueType) =>
      Controls(BackEnd.ThresholdsTab.Value).OfType<BeGrid>()
        .First(row => Children(row).OfType<BeLabel>().Any(label => label.Text.Value.StartsWith(issueType.Present())))
        .Elements.Select(element => element.Control).OfType<BeSpinner>().Single();

    /// <summary>
    /// The cells of each row of the grid, their texts joined.
    /// </summary>
    public static string[] RowTexts(BeTreeGrid grid) =>
      grid.Rows.Select(row => string.Join(" | ", row.Select(cell => (cell as BeRichText)?.Text.Value.ToString() ?? cell.ToString()))).ToArray();

    private static void WaitFor<T>(IViewableProperty<T> property, Func<T, bool> condition, string failure)
    {
      var done = new ManualResetEventSlim();
      using (var definition = new LifetimeDefinition())
      {
        property.Advise(definition.Lifetime, value =>
        {
          if (condition(value)) done.Set();
        });
        if (!done.Wait(Timeout))
          throw new TimeoutException(failure);
      }
    }

    public void Dispose() => myDefinition.Terminate();
  }
}
