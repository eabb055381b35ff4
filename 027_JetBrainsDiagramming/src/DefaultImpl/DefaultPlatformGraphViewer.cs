/*
 * Shell component that turns a diagram graph into a WPF control. GetDiagramControl wraps the graph
 * and defines a child lifetime nested in the caller's lifetime. It then obtains a descriptor
 * through the overridable CreateGraphDescriptor. Handlers registered on both the window control
 * and the graph control make data-context lookups for DiagramDescriptor return that descriptor.
 * Finally it refreshes the layout and hands back the graph control. The handlers and the wrapper
 * are bound to the caller's lifetime, so they go away when that lifetime ends.
 */
using System.Windows.Controls;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.ObjectModel;
using JetBrains.Application.Progress;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.Diagramming.Layout;
using JetBrains.Application.UI.Help;
using JetBrains.Application.UI.Tooltips;
using JetBrains.DataFlow;
using JetBrains.Diagramming.Wrapper;
using JetBrains.UI.Application;
using JetBrains.UI.DataContext;
using JetBrains.UI.Diagramming.API;
using JetBrains.UI.Extensions;
using JetBrains.UI.Interop;

namespace JetBrains.Diagramming.DefaultImpl
{
  [ShellComponent]
  [ZoneMarker(typeof (IUIInteractiveZone))]
  public class DefaultPlatformGraphViewer : IGraphViewer
  {
    /// <summary>
    /// Key under which the data rules below publish the descriptor, so actions can look it up from
    /// the data context of either control.
    /// </summary>
    public static readonly DataConstant<DiagramDescriptorBase> DiagramDescriptor = new DataConstant<DiagramDescriptorBase>("DiagramDescriptor");
    private readonly IShellLocks myLocks;
    private readonly IThreading myThreading;
    private readonly IActionBarManager myActionBarManager;
    private readonly IUIApplication myUiApplication;
    private readonly IColorThemeManager myColorThemeManager;

    public DefaultPlatformGraphViewer(IUIApplication uiApplication, IActionBarManager actionBarManager, IThreading threading, IShellLocks locks, IColorThemeManager colorThemeManager) {
      myUiApplication = uiApplication;
      myActionBarManager = actionBarManager;
      myThreading = threading;
      myLocks = locks;
      myColorThemeManager = colorThemeManager;
    }

    /// <summary>
    /// The wrapper is bound to the caller's lifetime, not to the child definition that the
    /// descriptor later owns.
    /// </summary>
    private AnyGraphWrapper CreateGraphWrapper(IDiagramGraph graph, Lifetime lifetime)
    {
      AnyGraphWrapper result = new AnyGraphWrapper(graph, lifetime, myActionBarManager, myUiApplication, myColorThemeManager);
      return result;
    }

    public virtual Control GetDiagramControl(string name, IDiagramGraph graph, Lifetime lifetime)
    {

      AnyGraphWrapper wrapper = CreateGraphWrapper(graph, lifetime);

      // The nested definition ends when the caller's lifetime ends, but the descriptor can also
      // terminate it on its own.
      LifetimeDefinition definition = Lifetime.Define(lifetime);
      AnyGraphDescriptor descriptor = CreateGraphDescriptor(definition, graph, myActionBarManager.ActionManager, wrapper, myActionBarManager);

      // The same rule is pushed on both controls so a lookup that starts from either element finds
      // the descriptor; the lambdas capture the single descriptor created above.
      wrapper.WindowControl.PushHandler<GetDataRulesEventArgs.GetDataRulesEventHandler>(lifetime, GetDataRulesEventArgs.GetDataRulesEvent,
                                        (sender, args) =>
                                        args.DataRules.AddRule(
                                          "Window->AnyGraphDescriptor",
                                          DiagramDescriptor, (IDataContext dataContext) => descriptor
                                          ));
      wrapper.GraphControl.PushHandler<GetDataRulesEventArgs.GetDataRulesEventHandler>(lifetime, GetDataRulesEventArgs.GetDataRulesEvent,
                                       (sender, args) =>
                                       args.DataRules.AddRule(
                                         "Graph->AnyGraphDescriptor",
                                         DiagramDescriptor, (IDataContext dataContext) => descriptor
                                         ));

      // Layout is refreshed only after the descriptor has been built and the rules registered.
      descriptor.YFilesWrapper.RefreshLayoutAll();

      return wrapper.GraphControl;

    }

    /// <summary>
    /// Override point for subclasses that need a derived descriptor; the default passes the
    /// definition, wrapper, action bar manager and shell locks.
    /// </summary>
    protected virtual AnyGraphDescriptor CreateGraphDescriptor(LifetimeDefinition definition, IDiagramGraph typeInheritanceGraph, IActionManager actionManager,
      AnyGraphWrapper wrapper, IActionBarManager actionBarManager)
    {
      return new AnyGraphDescriptor(definition, wrapper, actionBarManager, myLocks);
    }
  }
}
