/*
 * Top-level local history control that switches its content between the history tree panel and a
 * disabled notice. The constructor stores its services and builds the XAML content. It then
 * subscribes to the display's reload signal and loads the content once straight away. Each reload
 * checks whether local history is enabled and puts a new panel into the named content control.
 * Reloads triggered by the signal run through the shell locks, not directly on the raising thread.
 */
using System.Windows.Controls;
using JetBrains.Application.changes;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Options.OptionsDialog;
using JetBrains.Application.UI.TreeModels;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.DataFlow;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.TreeBrowser;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory.UI
{
  /// <summary>
  /// Interaction logic for LocalHistoryView.xaml
  /// </summary>
  public partial class LocalHistoryView : UserControl
  {
    private readonly Lifetime myLifetime;
    private readonly ILocalHistoryManager myLocalHistoryManager;
    private readonly ILocalHistoryDisplay myDisplay;
    private readonly IActionBarManager myActionBarManager;
    private readonly IUIApplication myEnvironment;
    private readonly IFilteredHistory myFilteredHistory;
    private readonly TreeModelBrowserDescriptorBase myLocalHistoryTreeModelBrowserDescriptor;
    private readonly ChangeManager myChangeManager;
    private readonly ResultListManager myResultListManager;
    private readonly IWindowsHookManager myWindowsHookManager;
    private readonly OptionsManager myOptionsManager;

    public LocalHistoryView(Lifetime lifetime, IShellLocks locks, ILocalHistoryManager localHistoryManager, ILocalHistoryDisplay display, 
      IFilteredHistory filteredHistory, TreeModelBrowserDescriptorBase localHistoryTreeModelBrowserDescriptor, IActionBarManager actionBarManager, 
      IUIApplication uiApplication, ChangeManager changeManager, ResultListManager resultListManager, IWindowsHookManager windowsHookManager,
      OptionsManager optionsManager)
    {
      myActionBarManager = actionBarManager;
      myEnvironment = uiApplication;
      myChangeManager = changeManager;
      myResultListManager = resultListManager;
      myWindowsHookManager = windowsHookManager;
      myOptionsManager = optionsManager;
      myLocalHistoryTreeModelBrowserDescriptor = localHistoryTreeModelBrowserDescriptor;
      myLifetime = lifetime;
      myLocalHistoryManager = localHistoryManager;
      myDisplay = display;
      myFilteredHistory = filteredHistory;

      // Must run before ReloadContents, because the ContentControl it fills is created from the
      // XAML.
      InitializeComponent();

      // The reload is passed to locks.ExecuteOrQueue under this view's lifetime, so it either runs
      // at once or is queued.
      display.ReloadContents.Advise(lifetime, args => locks.ExecuteOrQueue(lifetime, "ReloadContents", ReloadContents));
      ReloadContents();
    }

    private void ReloadContents()
    {
      // Every reload builds a new control; the tree panel always gets this view's lifetime and the
      // same descriptor instance.
      if (myLocalHistoryManager.IsLocalHistoryEnabled.Value)
        ContentControl.Content = new LocalHistoryTreePanel(myLifetime, myLocalHistoryTreeModelBrowserDescriptor, myEnvironment, myActionBarManager, myChangeManager, myResultListManager, myWindowsHookManager, myFilteredHistory);
      else
        ContentControl.Content = new LocalHistoryDisabledView(myDisplay, myOptionsManager);
    }
  }
}
