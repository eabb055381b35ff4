/*
 * LookupWindowManager creates completion lookups for a text control and keeps a single cached
 * VirtualLookupWindow, which it reuses for as long as the same text control and native parent stay
 * in place. CreateLookup gives each Lookup a factory lambda, so the window is built or fetched
 * through GetLookupWindow only when the lookup asks for it. Each window's show, hide and close
 * events feed back into the manager's handlers. Those handlers update myCurrentLookup, myIsShowing
 * and the cached window, then raise the manager's public events. Because every path reads and
 * writes these same fields, the current lookup and the cached window must stay consistent.
 */
using System;
using System.Drawing;
using JetBrains.Annotations;
using JetBrains.Application.CommandProcessing;
using JetBrains.Application.Components;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Fonts;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.Utils;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.CodeCompletion;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.FeatureSuggestion;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.ReSharper.Feature.Services.Lookup.FeatureSuggestion;
using JetBrains.ReSharper.Feature.Services.Lookup.Settings;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.UI.RichText;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup
{
  [SolutionComponent]
  public class LookupWindowManager : ILookupWindowManager, IHideImplementation<DummyLookupWindowManager>
  {
    [CanBeNull]
    private LookupBase myCurrentLookup;
        /// <summary>
        /// Set true in OnBeforeLookupWindowShown and false in OnAfterLookupWindowShown, so it is
        /// true only while a window is between its ShowBefore and ShowAfter events.
        /// </summary>
        private bool myIsShowing;
        [CanBeNull]
        private VirtualLookupWindow myCachedLookupWindow;
        [CanBeNull]
        private ITextControl myCachedTextControl;
        /// <summary>
        /// Changed only through the cookie from GetExternalDocumentChangeCookie.
        /// </summary>
        private bool myIsExternalDocumentChangeAllowed;

    [NotNull] private readonly IUIApplicationSimple myUIApplicationSimple;
    [NotNull] private readonly ILookupSummaryTrackerManager myLookupSummaryTrackerManager;
    [NotNull] private readonly IShellLocks myShellLocks;
    [NotNull] private readonly IActionManager myActionManager;
    [NotNull] private readonly ITooltipManager myTooltipManager;
    [NotNull] private readonly IExternalIntellisenseHost myIntellisenseHost;
    [NotNull] private readonly ICommandProcessor myCommandProcessor;
    [NotNull] private readonly IDocumentMarkupManager myDocumentMarkupManager;
    [NotNull] private readonly FontsManager myFontsManager;
    [NotNull] private readonly ITheming myTheming;

    [NotNull]
    public ISettingsStore SettingsStore
    {
            get;
            private set;
    }

    /// <summary>
    /// Each backing delegate starts as an empty anonymous method, so the handlers below can invoke
    /// it without a null check, even when no subscriber is attached.
    /// </summary>
    private EventHandler myAfterLookupWindowShown = delegate { };
    private EventHandler myBeforeLookupWindowShown = delegate { };
    private EventHandler myLookupWindowClosed = delegate { };

    public LookupWindowManager(
      [NotNull] IUIApplicationSimple uiApplicationSimple,
      [NotNull] ILookupSummaryTrackerManager lookupSummaryTrackerManager,
      [NotNull] IShellLocks shellLocks,
      [NotNull] ICommandProcessor commandProcessor,
      [NotNull] IDocumentMarkupManager documentMarkupManager,
      [NotNull] ISettingsStore settings,
      [NotNull] FontsManager fontsManager,
      [NotNull] ITheming theming,
      [NotNull] IActionManager actionManager,
      [NotNull] ITooltipManager tooltipManager,
      [NotNull] IExternalIntellisenseHost intellisenseHost)
    {
      myFontsManager = fontsManager;
      myTheming = theming;
      SettingsStore = settings;
      myUIApplicationSimple = uiApplicationSimple;
      myLookupSummaryTrackerManager = lookupSummaryTrackerManager;
      myShellLocks = shellLocks;
      myCommandProcessor = commandProcessor;
      myDocumentMarkupManager = documentMarkupManager;
      myActionManager = actionManager;
      myTooltipManager = tooltipManager;
      myIntellisenseHost = intellisenseHost;
    }

    /// <summary>
    /// When the flag is true it returns the lookup font, otherwise the default code font; both come
    /// from FontsManager properties read at call time.
    /// </summary>
    public virtual Font GetLookupwindowFont(bool useCompletionVsFond)
    {
      return useCompletionVsFond ? myFontsManager.LookupFont.Value : myFontsManager.DefaultCodeFont.Value;
    }

    public virtual ColorTheme GetColorScheme()
    {
      return myTheming.GetCurrentColorTheme();
    }

    #region ILookup

        public virtual ILookup CurrentLookup
        {
          get { return myCurrentLookup; }
          // The value is stored through an 'as' cast, so assigning an ILookup that is not a
          // LookupBase leaves CurrentLookup null.
          set { myCurrentLookup = value as LookupBase; }
        }

        /// <summary>
        /// Does nothing when no lookup is current; the same holds for HideProgressAnimation and
        /// ShowFeatureSuggestion.
        /// </summary>
        public virtual void ShowProgressAnimation()
        {
          if (myCurrentLookup != null)
            myCurrentLookup.Window.ShowProgressAnimation(false);
        }

        public virtual void HideProgressAnimation()
        {
          if (myCurrentLookup != null)
            myCurrentLookup.Window.HideProgressAnimation();
        }

        public void ShowFeatureSuggestion(ICodeCompletionFeatureSuggestion featureSuggestion)
        {
          if (myCurrentLookup != null)
            myCurrentLookup.Window.ShowFeatureSuggestion(featureSuggestion);
        }

        #endregion

    #region ILookupHost

        public virtual bool IsShowing
    {
      get { return myIsShowing; }
    }

        public virtual bool IsExternalDocumentChangeAllowed
    {
      get { return myIsExternalDocumentChangeAllowed; }
    }

        /// <summary>
        /// The bracket sets the flag true when the cookie is created and false when it is disposed.
        /// The flag is a plain bool with no count, so disposing a nested cookie clears it while the
        /// outer cookie is still alive.
        /// </summary>
        public virtual IDisposable GetExternalDocumentChangeCookie()
    {
      return
        Disposable.CreateBracket(
          () => myIsExternalDocumentChangeAllowed = true,
          () => myIsExternalDocumentChangeAllowed = false);
    }

        #endregion

    #region ILookupWindowManager

    public virtual ILookup CreateLookup(
      [NotNull] ITextControl textControl, TextRange textRange,
      [NotNull] ILookupItemsSource lookupItems,
      [NotNull] ISolution solution,
      LookupWindowOptions windowOptions,
      [CanBeNull] ISpecificCompletionSorter sorter = null)
    {
      // Null arguments throw here, before the Lookup is built, and not later when the window
      // factory runs.
      if (textControl == null)
        throw new ArgumentNullException("textControl");
      if (lookupItems == null)
        throw new ArgumentNullException("lookupItems");
      if (solution == null)
        throw new ArgumentNullException("solution");

      Logger.Assert(!textControl.IsDisposed, "textControl.IsDisposed");

      // The lambda is not run here; Lookup calls it with itself to get a window, which is then
      // attached to that lookup.
      return new Lookup(
        textControl, textRange, lookupItems, solution, windowOptions,
        (l) =>
          {
                  var lookupWindow = GetLookupWindow(l.TextControl, solution);
                  lookupWindow.AttachLookup(l);
                  return lookupWindow;
          },
        this,
        myLookupSummaryTrackerManager,
        myCommandProcessor,
        myShellLocks,
        myDocumentMarkupManager,
        SettingsStore,
        sorter,
        myIntellisenseHost);
    }

    /// <summary>
    /// Only concrete Lookup instances can be updated. Any other ILookup fails the assertion and the
    /// method returns without changing anything.
    /// </summary>
    public virtual void UpdateLookup(
      ILookup lookup, ILookupItemsSource lookupItems, LookupWindowOptions windowOptions,
      TextRange range, RichTextBlock[] completionType, CodeCompletionType[] completionTypes)
    {
      var actualLookup = lookup as Lookup;
      Logger.Assert(actualLookup != null, "actualLookup != null");
      if (actualLookup == null)
        return;

      // The options are assigned before UpdateSelection runs, so the selection update sees the new
      // window options.
      actualLookup.Options = windowOptions;
      actualLookup.UpdateSelection(lookupItems, range, completionType, completionTypes);
    }

    #endregion

    [NotNull]
    private VirtualLookupWindow GetLookupWindow([NotNull] ITextControl textControl, ISolution solution)
    {
       // A lookup that is still current means the previous one was never torn down. It is closed
       // through HideLookup and an error is logged, and then a window is handed out anyway.
       if (myCurrentLookup != null)
       {
               // Someone has already called this method one more time, without destroying previous lookup.
               // Register an error, force lookup to hide
               HideLookup();
               Logger.LogError("Another lookup is visible at the moment");
       }

       // A new window is built when none is cached, when the caller uses a different text control,
       // or when the cached window's native parent is no longer the control's root window.
       // Otherwise the cached window is reused.
       if (myCachedLookupWindow == null ||
               !ReferenceEquals(myCachedTextControl, textControl) ||
               !IsCorrectlyParented(myCachedLookupWindow, textControl))
       {
               if (myCachedLookupWindow != null)
               {
                       myCachedLookupWindow.Dispose();
                       myCachedLookupWindow = null;
               }

               myCachedTextControl = textControl;
               // When the text control is disposed, the handler disposes the cached window and
               // clears both cache fields, so the window does not outlive its editor.
               myCachedTextControl.BeforeDispose += 
                       delegate
                       {
                               if (myCachedLookupWindow != null)
                               {
                                       myCachedLookupWindow.Dispose();
                                       myCachedLookupWindow = null;
                               }
                               myCachedTextControl = null;
                       };

               // Height and cyclic selection are read from application-wide settings only at this
               // point. A changed setting reaches the lookup only when a new window is created.
               int lookupHeight    = SettingsStore.BindToContextTransient(ContextRange.ApplicationWide).GetValue((LookupWindowSettingsKey key) => key.LookupHeight);
               bool cyclicSelection    = SettingsStore.BindToContextTransient(ContextRange.ApplicationWide).GetValue((UserInterfaceSettings s) => s.CyclicSelectionInLists);
               CompletionFilterIconCache iconCache    = solution.GetComponent<CompletionFilterIconCache>();

               myCachedLookupWindow = new VirtualLookupWindow(
                       myUIApplicationSimple.MainWindow, myActionManager, myTooltipManager, myShellLocks, textControl, 
                       myCommandProcessor, myTheming, iconCache,
                       lookupHeight, cyclicSelection, false);
               Assertion.AssertNotNull(myCachedLookupWindow, "myCachedLookupWindow != null");

               var window = myCachedLookupWindow;
               // The handlers are subscribed now and removed when the window's lifetime ends. The
               // cache field is cleared only if it still refers to this window, because a newer
               // window may already have replaced it.
               window.Lifetime.AddBracket(
                       () =>
                       {
                               window.ShowBefore           += OnBeforeLookupWindowShown;        
                               window.ShowAfter            += OnAfterLookupWindowShown;         
                               window.WindowHidden         += OnBeforeLookupWindowHidden;       
                               window.WindowClose          += OnBeforeLookupWindowClosed;       
                       },
                       () =>
                       {
                               window.ShowBefore           -= OnBeforeLookupWindowShown;        
                               window.ShowAfter            -= OnAfterLookupWindowShown;         
                               window.WindowHidden         -= OnBeforeLookupWindowHidden;       
                               window.WindowClose          -= OnBeforeLookupWindowClosed;

                               if (ReferenceEquals(myCachedLookupWindow, window))
                                       myCachedLookupWindow = null;
                       });
       }

       // Double check that cached window is in valid state
       if (myCurrentLookup == null && myCachedLookupWindow != null && myCachedLookupWindow.Lookup != null)
       {
               // Invalid state. Detach old lookup
               myCachedLookupWindow.DetachLookup();
               Logger.LogError("A zombie lookup has been attached to lookup window");
       }

       // Assertion.NotNull asserts the field is set and returns it as the non-null result promised
       // by the attribute.
       return Assertion.NotNull(myCachedLookupWindow);
    }

    /// <summary>
    /// Compares the Win32 parent of the lookup window handle with the text control frame's root
    /// parent HWND. The window is reused only when the two handles are equal.
    /// </summary>
    private static bool IsCorrectlyParented(VirtualLookupWindow lookupWindow, ITextControl textControl)
        {
                IntPtr windowParent = User32Dll.Helpers.GetParent(lookupWindow.Handle);
                return (windowParent == textControl.Window.Frame.RootParentHwnd.Value);
    }

        /// <summary>
        /// Only the current lookup is closed; the cached window itself is kept.
        /// </summary>
        public virtual void HideLookup()
    {
      if (myCurrentLookup != null)
        myCurrentLookup.Close();
    }

    public event EventHandler AfterLookupWindowShown
    {
      add { myAfterLookupWindowShown += value; }
      remove { myAfterLookupWindowShown -= value; }
    }

    public event EventHandler BeforeLookupWindowShown
    {
      add { myBeforeLookupWindowShown += value; }
      remove { myBeforeLookupWindowShown -= value; }
    }

    public event EventHandler LookupWindowClosed
    {
      add { myLookupWindowClosed += value; }
      remove { myLookupWindowClosed -= value; }
    }

    /// <summary>
    /// On hide, LookupWindowClosed fires with the current lookup as sender, which may be null. The
    /// current lookup is then cleared, but the cached window stays for reuse.
    /// </summary>
    private void OnBeforeLookupWindowHidden(object sender, EventArgs args)
    {
        this.myLookupWindowClosed(this.myCurrentLookup, EventArgs.Empty);
        this.myCurrentLookup = null;
    }

    /// <summary>
    /// On close, the event fires only when a lookup is current. Both cache fields are dropped, so
    /// the next GetLookupWindow call builds a fresh window.
    /// </summary>
    private void OnBeforeLookupWindowClosed(object sender, EventArgs args)
    {
        if (this.myCurrentLookup != null)
        {
          this.myLookupWindowClosed(this.myCurrentLookup, EventArgs.Empty);
          this.myCurrentLookup = null;
        }
        this.myCachedLookupWindow = null;
        this.myCachedTextControl = null;
    }

    /// <summary>
    /// This closes any lookup that is still current before it records the sender's lookup. The
    /// sender's lookup must be a LookupBase, or the current lookup becomes null.
    /// </summary>
    private void OnBeforeLookupWindowShown(object sender, EventArgs e)
    {
        this.HideLookup();
        this.myCurrentLookup = ((ILookupWindow) sender).Lookup as LookupBase;
        // Set after HideLookup and the assignment, so BeforeLookupWindowShown subscribers see
        // IsShowing as true and the new lookup as current.
        this.myIsShowing = true;
        this.myBeforeLookupWindowShown(this, EventArgs.Empty);
    }

    private void OnAfterLookupWindowShown(object sender, EventArgs e)
    {
        // Cleared before AfterLookupWindowShown is raised, so subscribers to that event already
        // see IsShowing as false.
        this.myIsShowing = false;
        this.myAfterLookupWindowShown(this, EventArgs.Empty);
    }
  }
}
