/*
 * Drives a code-completion popup: it tracks the prefix typed at the caret, keeps the candidate
 * items grouped by location, re-evaluates and filters them as that prefix changes, and pushes the
 * result into a window that is built on demand. The constructor creates a lifetime nested in the
 * text control's lifetime and builds the context tracker and the first item set. ShowLookup must
 * then be called to create the window and display the items, and Close ends the lifetime, which
 * detaches the window, drops the item state and raises Closed. Prefix changes reported by the
 * tracker flow through PrefixChanged into UpdateCurrentItems, which evaluates items either
 * synchronously or on a CurrentItemsEvaluator and then calls ShowCurrentItems to refresh the list
 * and the selection. UpdateSelection merges later item batches into the stored groups, and a
 * sequence of highlighting trackers marks the replace range of the selected item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.CommandProcessing;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.Feature.Services.CodeCompletion;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.BaseRules;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.Impl;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupSessionOptions;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.PreferencePolicy;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Settings;
using JetBrains.ReSharper.Feature.Services.FeatureSettings;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.ReSharper.Feature.Services.Lookup.Settings;
using JetBrains.ReSharper.Feature.Services.Util;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Text;
using JetBrains.TextControl;
using JetBrains.TextControl.DataContext;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.UI.RichText;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Util.Threading.Tasks;
using TextRange = JetBrains.Util.TextRange;

namespace JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup
{
  /// <summary>
  /// Completion lookup session bound to one text control and solution; the object is unusable once
  /// its lifetime is terminated, and IsClosed reports exactly that.
  /// </summary>
  public class Lookup : LookupBase
  {
    #region Event handler
    /// <summary>
    /// Starts as a no-op delegate, so the field is non-null until every handler, including this
    /// one, has been removed.
    /// </summary>
    private EventHandler myClosed = (sender, args) =>
    {
    };

    /// <summary>
    /// Both accessors use a compare-and-swap loop: a new combined delegate is built from a
    /// snapshot, and the swap is retried whenever another thread replaced the field in between, so
    /// concurrent subscriptions are not lost without taking a lock.
    /// </summary>
    public override event EventHandler Closed
    {
      add
      {
        EventHandler eventHandler = myClosed;
        EventHandler comparand;
        do
        {
          comparand = eventHandler;
          var updated = (EventHandler) Delegate.Combine(comparand, value);
          // CompareExchange returns the value it found; if that differs from the snapshot the loop
          // runs again with the fresher value.
          eventHandler = Interlocked.CompareExchange<EventHandler>(ref myClosed, updated, comparand);
        } while ((object) eventHandler != (object) comparand);
      }
      remove
      {
        EventHandler eventHandler = myClosed;
        EventHandler comparand;
        do
        {
          comparand = eventHandler;
          var updated = (EventHandler) Delegate.Remove(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler>(ref myClosed, updated, comparand);
        } while ((object) eventHandler != (object) comparand);
      }
    }
    #endregion

    /// <summary>
    /// Raised by ShowCurrentItems with the evaluated items just before they go to the window; a
    /// handler may close the lookup, which ShowCurrentItems checks right after the call.
    /// </summary>
    private ItemsHandler myBeforeShownItemsUpdated = (sender, args) =>
    {
    };

    public override event ItemsHandler BeforeShownItemsUpdated
    {
      add
      {
        ItemsHandler itemsHandler = myBeforeShownItemsUpdated;
        ItemsHandler comparand;
        do
        {
          comparand = itemsHandler;
          var updated = (ItemsHandler) Delegate.Combine(comparand, value);
          itemsHandler = Interlocked.CompareExchange<ItemsHandler>(ref myBeforeShownItemsUpdated, updated, comparand);
        } while ((object) itemsHandler != (object) comparand);
      }
      remove
      {
        ItemsHandler itemsHandler = myBeforeShownItemsUpdated;
        ItemsHandler comparand;
        do
        {
          comparand = itemsHandler;
          var updated = (ItemsHandler) Delegate.Remove(comparand, value);
          itemsHandler = Interlocked.CompareExchange<ItemsHandler>(ref myBeforeShownItemsUpdated, updated, comparand);
        } while ((object) itemsHandler != (object) comparand);
      }
    }

    /// <summary>
    /// Creates the window from this lookup; ShowLookup calls it once, inside a lifetime bracket
    /// that detaches the window again on close.
    /// </summary>
    private readonly Func<Lookup, VirtualLookupWindow> myWindowBuilder;
    private readonly ILookupWindowManager myLookupWindowManager;
    private readonly ILookupSummaryTrackerManager myLookupSummaryTrackerManager;
    private readonly IShellLocks myShellLocks;
    private readonly UserDataHolder myDataHolder = new UserDataHolder();
    private readonly ICommandProcessor myCommandProcessor;
    /// <summary>
    /// Cleared on the first prefix change; UseSoftFocus reads it for the SoftOnPrefixChange focus
    /// behaviour.
    /// </summary>
    private bool myShowingFirstTime = true;
    /// <summary>
    /// Filters whose state is not none; GetNotNarrowedItems uses them to decide which items stay
    /// visible.
    /// </summary>
    private List<ICompletionListFilter> myActiveFilters;
    private readonly LookupActions myActions;
    /// <summary>
    /// Null until ShowLookup runs, so code reached from the constructor must not assume a window
    /// exists.
    /// </summary>
    private VirtualLookupWindow myWindow;
    private readonly Lifetime myLifetime;
    /// <summary>
    /// Terminating this definition is the only way the lookup closes; every cleanup action is
    /// registered on its lifetime.
    /// </summary>
    private readonly LifetimeDefinition myLifetimeDefinition;
    /// <summary>
    /// Holds at most one highlighting tracker at a time; each Next call ends the previous tracker's
    /// lifetime before starting the new one.
    /// </summary>
    private readonly SequentialLifetimes myHighlightingTrackerSequence;
    private readonly IDocumentMarkupManager myDocumentMarkupManager;
    private readonly IExternalIntellisenseHost myIntellisenseHost;
    private readonly IContextBoundSettingsStore mySettingsStore;
    /// <summary>
    /// Prefix or Substring matching, chosen once in the constructor from the middle-matching
    /// setting.
    /// </summary>
    private readonly IdentifierMatchingStyle myIdentifierMatchingStyle;
    private readonly ITaskHost myTaskHost;
    private ILookupItemSelectionStrategy mySelectionStrategy;
    /// <summary>
    /// Prefix the lookup last reacted to in PrefixChanged; compared with myCurrentItemsPrefix to
    /// know whether the shown items are stale.
    /// </summary>
    private string myCurrentPrefix;
    /// <summary>
    /// Remembers whether the options reported an empty lookup, so UpdateSelection knows it must
    /// rebuild the context tracker.
    /// </summary>
    private bool myIsEmpty;
    /// <summary>
    /// Prefix the items in myCurrentItems were evaluated for; set only after an evaluation
    /// completes.
    /// </summary>
    private string myCurrentItemsPrefix;
    /// <summary>
    /// Set when the selection is moved by paging or arrow keys, and used to keep the user's choice
    /// when the list is refreshed.
    /// </summary>
    private bool mySelectionWasChangedWithKeys;
    /// <summary>
    /// Raised through NotifyCurrentItemChanged, which also refreshes the replace-range
    /// highlighting.
    /// </summary>
    private EventHandler myCurrentItemChanged = (sender, args) =>
    {
    };

    public override event EventHandler CurrentItemChanged
    {
      add
      {
        EventHandler eventHandler = myCurrentItemChanged;
        EventHandler comparand;
        do
        {
          comparand = eventHandler;
          var updated = (EventHandler) Delegate.Combine(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler>(ref myCurrentItemChanged, updated, comparand);
        } while ((object) eventHandler != (object) comparand);
      }
      remove
      {
        EventHandler eventHandler = myCurrentItemChanged;
        EventHandler comparand;
        do
        {
          comparand = eventHandler;
          var updated = (EventHandler) Delegate.Remove(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler>(ref myCurrentItemChanged, updated, comparand);
        } while ((object) eventHandler != (object) comparand);
      }
    }
    #region Event
    /// <summary>
    /// Receives the new filter list after ActiveFilters has changed and the items were
    /// re-evaluated.
    /// </summary>
    private FiltersChangedHandler myActiveFiltersChanged = (activeFilters) =>
    {
    };

    public override event FiltersChangedHandler ActiveFiltersChanged
    {
      add
      {
        FiltersChangedHandler filtersChangedHandler = myActiveFiltersChanged;
        FiltersChangedHandler comparand;
        do
        {
          comparand = filtersChangedHandler;
          var updated = (FiltersChangedHandler) Delegate.Combine(comparand, value);
          filtersChangedHandler = Interlocked.CompareExchange<FiltersChangedHandler>(ref myActiveFiltersChanged, updated, comparand);
        } while ((object) filtersChangedHandler != (object) comparand);
      }
      remove
      {
        FiltersChangedHandler filtersChangedHandler = myActiveFiltersChanged;
        FiltersChangedHandler comparand;
        do
        {
          comparand = filtersChangedHandler;
          var updated = (FiltersChangedHandler) Delegate.Remove(comparand, value);
          filtersChangedHandler = Interlocked.CompareExchange<FiltersChangedHandler>(ref myActiveFiltersChanged, updated, comparand);
        } while ((object) filtersChangedHandler != (object) comparand);
      }
    }
    #endregion

    /// <summary>
    /// Raised by NotifyTyping with each typed character.
    /// </summary>
    private EventHandler<EventArgs<char>> myTyping = (sender, args) =>
    {
    };

    public override event EventHandler<EventArgs<char>> Typing
    {
      add
      {
        EventHandler<EventArgs<char>> eventHandler = myTyping;
        EventHandler<EventArgs<char>> comparand;
        do
        {
          comparand = eventHandler;
          var updated = (EventHandler<EventArgs<char>>) Delegate.Combine(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<EventArgs<char>>>(ref myTyping, updated, comparand);
        } while ((object) eventHandler != (object) comparand);
      }
      remove
      {
        EventHandler<EventArgs<char>> eventHandler = myTyping;
        EventHandler<EventArgs<char>> comparand;
        do
        {
          comparand = eventHandler;
          var updated = (EventHandler<EventArgs<char>>) Delegate.Remove(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<EventArgs<char>>>(ref myTyping, updated, comparand);
        } while ((object) eventHandler != (object) comparand);
      }
    }

    public override bool IsClosed
    {
      // True once Close has terminated the lifetime or the text control's own lifetime ended,
      // since the lookup lifetime is nested in it.
      get { return myLifetime.IsTerminated; }
    }

    public override ILookupWindow Window
    {
      get { return myWindow; }
    }

    protected override void SetSelection(LookupSelection value, bool isPreservingSelection)
    {
      // Requires the window; both selection accessors throw if called before ShowLookup has
      // created it.
      myWindow.SetSelection(value, isPreservingSelection);
    }

    public override LookupSelection GetSelection()
    {
      return myWindow.GetSelection();
    }

    /// <summary>
    /// Validates the required arguments, wires all state to a nested lifetime and loads the first
    /// items; the window is not created here.
    /// </summary>
    public Lookup([NotNull] ITextControl textControl, TextRange textRange, ILookupItemsSource lookupItemsSource, ISolution solution, LookupWindowOptions options, [NotNull] Func<Lookup, VirtualLookupWindow> windowBuilder, ILookupWindowManager lookupWindowManager, ILookupSummaryTrackerManager lookupSummaryTrackerManager, ICommandProcessor commandProcessor, IShellLocks shellLocks, IDocumentMarkupManager documentMarkupManager, ISettingsStore settingsStore, ISpecificCompletionSorter sorter, IExternalIntellisenseHost intellisenseHost) : base(textControl, solution, options, sorter)
    {
      if (textControl == null)
        throw new ArgumentNullException("textControl");
      if (lookupItemsSource == null)
        throw new ArgumentNullException("lookupItemsSource");
      if (solution == null)
        throw new ArgumentNullException("solution");
      if (windowBuilder == null)
        throw new ArgumentNullException("windowBuilder");
      // Nesting under the text control's lifetime closes the lookup automatically when the text
      // control goes away.
      myLifetimeDefinition = DataFlow.Lifetimes.Define(textControl.Lifetime, null, null, null);
      myLifetime = myLifetimeDefinition.Lifetime;
      // Settings bound to the solution's data context; used for filter, sorting and window display
      // options.
      mySettingsStore = settingsStore.BindToContextTransient(ContextRange.Smart(((IProjectModelElement) solution).ToDataContext()));
      myTaskHost = ((IThreading) JetBrains.ReSharper.Resources.Shell.Shell.Instance.GetComponent<IShellLocks>()).Tasks;
      // With middle matching enabled, an item like "GetValue" can match the typed text "val";
      // otherwise only prefix matches count.
      bool middleMatching = settingsStore.GetValue(textControl.ToDataContext(), (CodeCompletionSettingsKey key) => key.MiddleMatchingCompletion);
      myIdentifierMatchingStyle = middleMatching ? IdentifierMatchingStyle.Substring : IdentifierMatchingStyle.Prefix;
      myWindowBuilder = windowBuilder;
      myLookupWindowManager = lookupWindowManager;
      myLookupSummaryTrackerManager = lookupSummaryTrackerManager;
      myCommandProcessor = commandProcessor;
      myShellLocks = shellLocks;
      myDocumentMarkupManager = documentMarkupManager;
      myIntellisenseHost = intellisenseHost;
      myActions = new LookupActions(this);
      // Registered before everything else, so Closed is raised as part of lifetime termination.
      myLifetime.AddAction(() =>
        {
          EventHandler closed = myClosed;
          if (closed == null)
            return;
          closed(this, EventArgs.Empty);
        });
      // Creates the context tracker and the first item groups; needs myLifetime and the settings
      // store, so it must run after them.
      InitializeSelection(myLifetime, lookupItemsSource, textRange);
      // Lives on an eternal lifetime so it can outlive individual trackers; the action below ends
      // its current tracker when the lookup closes.
      myHighlightingTrackerSequence = new SequentialLifetimes(EternalLifetime.Instance);
      myLifetime.AddAction(() => ReadLockCookie.Execute(() => myHighlightingTrackerSequence.TerminateCurrent()));
      // Only filters that are shown or hidden take part in filtering; filters in state none are
      // left out.
      myActiveFilters = new List<ICompletionListFilter>(options.Filters.Where((ICompletionListFilter f) => f.State != CompletionListFilterState.none));
    }

    public override List<ICompletionListFilter> ActiveFilters
    {
      get { return myActiveFilters; }
      set
      {
        // Assigning an equal sequence does nothing, avoiding a needless re-evaluation and event.
        if (myActiveFilters != null && myActiveFilters.SequenceEqual(value))
          return;
        // The new list is stored at once, but items are re-evaluated and subscribers notified only
        // when the queued work runs.
        myActiveFilters = value;
        ((IThreading) myShellLocks).ExecuteOrQueue("Update current items", (() =>
        {
          this.UpdateCurrentItems(true, true);
          // Subscribers are notified in a separate queued read-lock action after the asynchronous
          // item update has been started.
          myShellLocks.QueueReadLock("UpdateCurrentItems", (() =>
          {
            FiltersChangedHandler filtersChangedHandler = myActiveFiltersChanged;
            if (filtersChangedHandler == null)
              return;
            filtersChangedHandler(myActiveFilters);
          }));
        }));
      }
    }

    /// <summary>
    /// Raises CurrentItemChanged under a read lock and compilation context, then re-highlights the
    /// replace range for the new selection.
    /// </summary>
    public void NotifyCurrentItemChanged()
    {
      using (ReadLockCookie readLockCookie = ReadLockCookie.Create())
      {
        using (CompilationContextCookie.GetOrCreate(myTextControl.GetContext(mySolution)))
        {
          this.myCurrentItemChanged(this, EventArgs.Empty);
          this.UpdateHighlighting();
        }
      }
    }

    /// <summary>
    /// Creates the window, evaluates items for the current prefix and displays them; calling it
    /// again or after close does nothing.
    /// </summary>
    public override void ShowLookup(Action continuation = null)
    {
      if (IsClosed || myWindow != null)
        return;
      myActions.AddActionHandlers(myLifetime, myIntellisenseHost);
      // The bracket builds the window immediately and detaches the lookup from it when the
      // lifetime ends.
      myLifetime.AddBracket(() => myWindow = myWindowBuilder(this), () => myWindow.DetachLookup());
      // Without a tracker there is nothing to show, and the continuation is not called.
      if (myPrefixTracker == null)
      {
        myCurrentItems = null;
        return;
      }
      else
      {
        // No acceptance context means the caret has left a usable range, so the lookup closes
        // instead of showing.
        LookupItemAcceptanceContext? itemAcceptanceContext = myPrefixTracker.GetItemAcceptanceContext();
        if (!itemAcceptanceContext.HasValue)
        {
          myCurrentItems = null;
          Close();
          return;
        }
        else
        {
          string prefix = itemAcceptanceContext.Value.Prefix;
          // The evaluation is queued on a barrier tied to the lookup lifetime, and the barrier is
          // disposed before ShowWindow reads myCurrentItems.
          var taskBarrier = myTaskHost.CreateBarrier(myLifetime, null, true, true);
          try
          {
            Action action = (() =>
              {
                this.myCurrentItems = this.EvaluateCurrentItems(prefix, this.myIdentifierMatchingStyle, this.ActiveFilters);
                this.myCurrentItemsPrefix = prefix;
              });
            taskBarrier.EnqueueJob(action, CompilationContextCookie.GetContext());
          }
          finally
          {
            if (taskBarrier != null)
              taskBarrier.Dispose();
          }
        }
      }
      // The continuation runs only when the lookup got as far as showing the window.
      ShowWindow();
      if (continuation == null)
        return;
      continuation();
    }

    /// <summary>
    /// Puts the evaluated items into the window, shows it at the start of the replace range and
    /// starts the services that live while it is open.
    /// </summary>
    private void ShowWindow()
    {
      bool showFilters = mySettingsStore.GetValue((CompletionFiltersSettingsKey key) => key.ShowFilters);
      bool enableFilters = mySettingsStore.GetValue((CompletionFiltersSettingsKey key) => key.EnableFilters);
      // Filters are passed only when both the show and enable filter settings are on.
      this.ShowCurrentItems(true, false, showFilters && enableFilters ? this.Options.Filters : null, this.Options.Options);
      LookupItemAcceptanceContext acceptanceContext = Assertion.NotNull(myPrefixTracker.GetItemAcceptanceContext());
      // When the window declines to show, the size, filters, daemon suspension, highlighting and
      // statistics steps are all skipped.
      if (!myWindow.Show(acceptanceContext.TextRange.StartOffset))
        return;
      myWindow.EvaluateSize(true);
      if (showFilters && enableFilters)
        myWindow.ShowFilters(this.Options.Filters);
      // Background analysis stays suspended until the lookup lifetime ends, when the returned
      // handle is disposed.
      myLifetime.AddDispose(mySolution.GetComponent<IDaemonSuspender>().Suspend());
      if (this.Options.ShowParameterInfo)
        myLookupSummaryTrackerManager.TrackWindow(this);
      this.UpdateHighlighting();
      // An empty lookup shows a progress animation, which UpdateSelection hides when items arrive.
      if (this.Options.IsEmpty)
        myWindow.ShowProgressAnimation(false);
      ICompletionStatisticsManager statisticsManager = mySolution.GetComponent<ICompletionStatisticsManager>();
      statisticsManager.LookupWindowIsShown();
    }

    public override void NotifyTyping(char c)
    {
      this.myTyping(this, new EventArgs<char>(c));
    }

    /// <summary>
    /// Terminating the lifetime runs all registered cleanup; an exception from any of it is logged
    /// rather than passed to the caller.
    /// </summary>
    public override void Close()
    {
      try
      {
        myLifetimeDefinition.Terminate();
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    public override void Dispose()
    {
      this.Close();
    }

    /// <summary>
    /// Replaces any previous highlighting tracker; the new one starts only if highlighting applies
    /// and an item is selected.
    /// </summary>
    private void UpdateHighlighting()
    {
      // The lambda receives the lifetime of the new sequence slot, which the next call or close
      // terminates.
      this.myHighlightingTrackerSequence.Next(l =>
      {
        if (!this.ShowHighlighting())
          return;
        LookupSelection selection = this.GetSelection();
        if (selection.Item == null || this.myPrefixTracker == null)
          return;
        new LookupHighlightingTracker(l, this.myTextControl, this.GetSelection().Item, this.myPrefixTracker, this.myShellLocks, this.myDocumentMarkupManager).StartHighlighting();
      });
    }

    /// <summary>
    /// Highlighting the replace range matters only when Tab and Enter insert differently, for
    /// example when Tab replaces the word after the caret and Enter only inserts.
    /// </summary>
    private bool ShowHighlighting()
    {
      if (this.IsClosed || !this.Options.HighlightReplaceRange)
        return false;
      return this.Options.TabInsertType != this.Options.EnterInsertType;
    }

    public void Complete(LookupItemInsertType lookupItemInsertType)
    {
      this.Complete(Suffix.Empty, lookupItemInsertType);
    }

    /// <summary>
    /// Returns false when no completor can be created for the current state, for example with no
    /// item to complete.
    /// </summary>
    public override bool Complete(Suffix suffix, LookupItemInsertType lookupItemInsertType)
    {
      LookupItemCompletor lookupItemCompletor = this.CreateCompletor(suffix, lookupItemInsertType);
      if (lookupItemCompletor == null)
        return false;
      lookupItemCompletor.CompleteItem();
      return true;
    }

    /// <summary>
    /// Arbitrary per-lookup data kept in a holder that lives as long as this object.
    /// </summary>
    public override T GetData<T>(Key<T> key)
    {
      return this.myDataHolder.GetData<T>(key);
    }

    public override IEnumerable<KeyValuePair<object, object>> EnumerateData()
    {
      return this.myDataHolder.EnumerateData();
    }

    public override void PutData<T>(Key<T> key, T val)
    {
      this.myDataHolder.PutData<T>(key, val);
    }

    /// <summary>
    /// Reads the tracker on each call, so the range follows the user's edits; InvalidRange means no
    /// acceptance context exists.
    /// </summary>
    public override TextRange TextRange
    {
      get
      {
        LookupItemAcceptanceContext? itemAcceptanceContext = this.myPrefixTracker.GetItemAcceptanceContext();
        if (!itemAcceptanceContext.HasValue)
          return TextRange.InvalidRange;
        return itemAcceptanceContext.Value.TextRange;
      }
    }

    /// <summary>
    /// Creates the context tracker for the given range and stores the source's first items as the
    /// relevance list.
    /// </summary>
    private void InitializeSelection([NotNull] Lifetime lifetime, ILookupItemsSource lookupItemsSource, TextRange textRange)
    {
      // From the constructor myWindow is still null, so this block is skipped there.
      if (myWindow != null)
      {
        myWindow.HideProgressAnimation();
        bool showFilters = mySettingsStore.GetValue((CompletionFiltersSettingsKey key) => key.ShowFilters);
        bool enableFilters = mySettingsStore.GetValue((CompletionFiltersSettingsKey key) => key.EnableFilters);
        if (showFilters && enableFilters)
          myWindow.ShowFilters(this.Options.Filters);
      }
      // Clearing the item map and tracker on close makes later updates see a null tracker and stop
      // early.
      lifetime.AddAction(() => myItemsByLocation = null);
      lifetime.AddAction(() => myPrefixTracker = null);
      // The tracker is disposed with the lifetime and assigned to myPrefixTracker in the same
      // expression.
      lifetime.AddDispose(myPrefixTracker = new ContextTracker(myTextControl, textRange, mySolution, myLookupWindowManager, this.Options.InitialPrefixIsShortest, this.Options.DisallowChangesAfterInitialOffset));
      LookupItemAcceptanceContext? itemAcceptanceContext = myPrefixTracker.GetItemAcceptanceContext();
      // Without an acceptance context the item map stays null and no ContextChanged handler is
      // attached.
      if (!itemAcceptanceContext.HasValue)
        return;
      LookupItems lookupItems = lookupItemsSource.GetLookupItems(itemAcceptanceContext.Value);
      myItemsByLocation = new Dictionary<ItemsLocation, IList<ILookupItem>>
      {
        { ItemsLocation.InRelevanceList, lookupItems.ItemsOrderedByDisplay }
      };
      mySelectionStrategy = lookupItemsSource.SelectionStrategy;
      myIsEmpty = this.Options.IsEmpty;
      // The handler is attached now and detached when the lifetime ends, so prefix changes stop
      // reaching a closed lookup.
      lifetime.AddBracket(() => myPrefixTracker.ContextChanged += PrefixChanged, () => myPrefixTracker.ContextChanged -= PrefixChanged);
    }

    /// <summary>
    /// Adds a further batch of items from a completion source, re-evaluates the visible list and
    /// optionally shows which completion types produced it.
    /// </summary>
    public void UpdateSelection(ILookupItemsSource lookupItemsSource, TextRange textRange, RichTextBlock[] completionType, CodeCompletionType[] completionTypes)
    {
      if (this.myLifetime.IsTerminated)
        return;
      if (myWindow != null)
      {
        myWindow.HideProgressAnimation();
        bool showFilters = mySettingsStore.GetValue((CompletionFiltersSettingsKey key) => key.ShowFilters);
        bool enableFilters = mySettingsStore.GetValue((CompletionFiltersSettingsKey key) => key.EnableFilters);
        if (showFilters && enableFilters)
          myWindow.ShowFilters(this.Options.Filters);
      }
      // A missing tracker or a previously empty lookup gets a fresh tracker for the new range; the
      // old one is unsubscribed first, and every tracker is disposed when the lookup closes.
      if (myPrefixTracker == null || myIsEmpty)
      {
        if (myPrefixTracker != null)
          myPrefixTracker.ContextChanged -= PrefixChanged;
        myLifetime.AddDispose(myPrefixTracker = new ContextTracker(myTextControl, textRange, mySolution, myLookupWindowManager, this.Options.InitialPrefixIsShortest, this.Options.DisallowChangesAfterInitialOffset));
        myPrefixTracker.ContextChanged += PrefixChanged;
      }
      myIsEmpty = this.Options.IsEmpty;
      LookupItemAcceptanceContext? itemAcceptanceContext = myPrefixTracker.GetItemAcceptanceContext();
      if (!itemAcceptanceContext.HasValue)
        return;
      // The user's sorting choice decides how the new batch is combined with the stored items.
      LookupListSorting sorting = ServicesFeatureSettings.GetInstance().GetLookupListSorting(ReadLookupListSorting);
      LookupItems lookupItems = lookupItemsSource.GetLookupItems(itemAcceptanceContext.Value);
      // Dynamic lookups rebuild the relevance list by merging; others add to the relevance list or
      // to a before or after slot.
      if (this.Options.IsDynamic)
      {
        myItemsByLocation[ItemsLocation.InRelevanceList] = MergeLookupItems(itemAcceptanceContext, lookupItems, sorting);
      }
      else
      {
        // A sorting value other than these two leaves the stored items unchanged.
        switch (sorting)
        {
          case LookupListSorting.ByRelevance:
            PutItemsSortByRelevance(lookupItems);
            break;
          case LookupListSorting.Alphabetically:
            PutItemsSortNormally(lookupItems, sorting);
            break;
        }
      }
      mySelectionStrategy = lookupItemsSource.SelectionStrategy;
      this.UpdateCurrentItems(true, true);
      // The completion type is shown only once the window exists and the setting allows it.
      if (completionType != null && myWindow != null)
      {
        bool showCompletionType = mySettingsStore.GetValue((LookupWindowSettingsKey key) => key.ShowCompletionType);
        if (showCompletionType)
          myWindow.ShowCompletionType(completionType, completionTypes);
      }
    }

    /// <summary>
    /// Appends the new items to the stored relevance list without re-sorting, so earlier items keep
    /// their place ahead of the new batch.
    /// </summary>
    private void PutItemsSortByRelevance([NotNull] LookupItems lookupItems)
    {
      IList<ILookupItem> source;
      if (!this.myItemsByLocation.TryGetValue(ItemsLocation.InRelevanceList, out source))
        source = new List<ILookupItem>();
      // Adds to the existing list object in place, so anything else holding that list sees the new
      // items as well.
      CollectionUtil.AddRange<ILookupItem, ILookupItem>(source, lookupItems.ItemsOrderedByDisplay);
      this.myItemsByLocation[ItemsLocation.InRelevanceList] = source;
    }

    /// <summary>
    /// Places the batch according to Options.ItemsLocation; the before and after slots are
    /// replaced, while the relevance list is merged and re-sorted.
    /// </summary>
    private void PutItemsSortNormally([NotNull] LookupItems lookupItems, LookupListSorting sorting)
    {
      switch (this.Options.ItemsLocation)
      {
        case ItemsLocation.BeforeEverything:
          this.myItemsByLocation[ItemsLocation.BeforeEverything] = lookupItems.ItemsOrderedByDisplay;
          break;
        case ItemsLocation.AfterEverything:
          this.myItemsByLocation[ItemsLocation.AfterEverything] = lookupItems.ItemsOrderedByDisplay;
          break;
        default:
          IList<ILookupItem> relevanceItems;
          if (!this.myItemsByLocation.TryGetValue(ItemsLocation.InRelevanceList, out relevanceItems))
          {
            // First batch for the relevance list: sorted on its own and added as a new entry.
            relevanceItems = new SortedLookupItemsList((lookupItems.ItemsOrderedByDisplay)).GetSortedItems(null, sorting).ToList<ILookupItem>();
            this.myItemsByLocation.Add(ItemsLocation.InRelevanceList, relevanceItems);
            break;
          }
          // Later batches are concatenated with the stored items and the whole list is sorted
          // again, so new items interleave with old ones.
          relevanceItems = new SortedLookupItemsList(relevanceItems.Concat<ILookupItem>((lookupItems.ItemsOrderedByDisplay))).GetSortedItems(null, sorting).ToList<ILookupItem>();
          this.myItemsByLocation[ItemsLocation.InRelevanceList] = relevanceItems;
          break;
      }
    }

    /// <summary>
    /// Only records that paging or arrow keys moved the selection, so later refreshes can keep it;
    /// other keys are ignored here.
    /// </summary>
    public override void HandleKeyDown([NotNull] KeyEventArgs args)
    {
      switch (args.KeyCode)
      {
        case Keys.Prior:
        case Keys.Next:
        case Keys.Up:
        case Keys.Down:
          this.mySelectionWasChangedWithKeys = true;
          break;
        case Keys.Right:
          break;
      }
    }

    /// <summary>
    /// Builds the relevance list for a dynamic lookup by keeping earlier dynamic items that still
    /// fit the prefix, adding new items and then re-sorting everything together with all static
    /// items.
    /// </summary>
    private List<ILookupItem> MergeLookupItems(LookupItemAcceptanceContext? acceptanceContext, LookupItems lookupItems, LookupListSorting sorting)
    {
      // Static and dynamic items are gathered from every location group, so the result folds all
      // groups into one list.
      List<ILookupItem> staticItems = this.myItemsByLocation.SelectMany<KeyValuePair<ItemsLocation, IList<ILookupItem>>, ILookupItem>(a => a.Value).Where<ILookupItem>(item => !item.IsDynamic).ToList<ILookupItem>();
      List<ILookupItem> dynamicItems = this.myItemsByLocation.SelectMany<KeyValuePair<ItemsLocation, IList<ILookupItem>>, ILookupItem>(a => a.Value).Where<ILookupItem>(item => item.IsDynamic).ToList<ILookupItem>();
      string prefix = null;
      if (acceptanceContext.HasValue)
        prefix = ((LookupItemAcceptanceContext) acceptanceContext).Prefix;
      PrefixMatcher prefixMatcher = new PrefixMatcher(prefix, this.myIdentifierMatchingStyle);
      // A dynamic item survives if it still matches the prefix and was produced for a prefix no
      // longer than the current one; with prefix "ab", an item made for "abc" is dropped while one
      // made for "a" is kept.
      IList<ILookupItem> survivingItems = prefix != null ? dynamicItems.Where<ILookupItem>(item =>
      {
        if (item.Match(prefixMatcher, this.myTextControl) == null)
          return false;
        string data = LookupItemUtil.GetData<string>(item, BaseDynamicRule.PrefixKey);
        if (data == null)
          return true;
        return data.Length <= ((LookupItemAcceptanceContext) acceptanceContext).Prefix.Length;
      }).ToList<ILookupItem>() : EmptyList<ILookupItem>.InstanceList;
      // Display names of surviving items, used to avoid adding a new dynamic item that duplicates
      // one already kept.
      JetHashSet<string> survivingNames = EnumerableExJet.ToHashSet<string>(survivingItems.Select<ILookupItem, string>(i => i.DisplayName.ToString()));
      List<ILookupItem> mergedItems = survivingItems.ToList<ILookupItem>();
      // Surviving text items are marked to be placed at the top.
      foreach (TextLookupItemBase textLookupItemBase in mergedItems.OfType<TextLookupItemBase>())
        LookupItemUtil.PlaceTop(textLookupItemBase);
      foreach (ILookupItem lookupItem in lookupItems.ItemsOrderedByDisplay)
      {
        // New items without a prefix marker are always added; marked items are added only if no
        // surviving item has the same display name, so "Foo" kept from before blocks a new "Foo".
        if (LookupItemUtil.GetData<string>(lookupItem, BaseDynamicRule.PrefixKey) == null)
          mergedItems.Add(lookupItem);
        else if (!survivingNames.Contains(lookupItem.DisplayName.ToString()))
          mergedItems.Add(lookupItem);
      }
      // Static items are appended after the merged items, and the sort then decides the final
      // order.
      return new SortedLookupItemsList(mergedItems.Concat<ILookupItem>(staticItems)).GetSortedItems(null, sorting).ToList<ILookupItem>();
    }

    /// <summary>
    /// Re-evaluates the visible items for the tracker's current prefix; prefixChange selects the
    /// asynchronous path, and a missing acceptance context closes the lookup.
    /// </summary>
    private void UpdateCurrentItems(bool prefixChange, bool canPreserveSelection = true)
    {
      string prefix;
      using (ReadLockCookie readLockCookie = ReadLockCookie.Create())
      {
        // The prefix is read under a read lock, and the lock is released before evaluation starts.
        if (this.myPrefixTracker == null)
        {
          this.myCurrentItems = null;
          return;
        }
        LookupItemAcceptanceContext? itemAcceptanceContext = this.myPrefixTracker.GetItemAcceptanceContext();
        if (!itemAcceptanceContext.HasValue)
        {
          this.myCurrentItems = null;
          this.Close();
          return;
        }
        prefix = itemAcceptanceContext.Value.Prefix;
      }
      using (CompilationContextCookie.GetOrCreate(this.myTextControl.GetContext(this.mySolution)))
      {
        // The synchronous path keeps the selection only if the caller allows it and the user moved
        // it with keys; the asynchronous path keeps it if either is true.
        if (!prefixChange)
        {
          this.myCurrentItems = this.EvaluateCurrentItems(prefix, this.myIdentifierMatchingStyle, this.ActiveFilters);
          this.ShowCurrentItems(this.Options.NarrowList, canPreserveSelection & this.mySelectionWasChangedWithKeys, null, null);
        }
        else
        {
          // Clearing the flag lets the new background evaluation react to interruptions by
          // retrying.
          this.myInterruptCurrentItemsEvaluation = false;
          this.UpdateCurrentItemsAsync(prefix, canPreserveSelection);
        }
      }
    }

    /// <summary>
    /// Evaluates items on a CurrentItemsEvaluator; when it finishes the result is shown, and when
    /// it is interrupted the evaluation restarts only if the prefix has not changed since.
    /// </summary>
    private void UpdateCurrentItemsAsync(string prefix, bool canPreserveSelection)
    {
      // The compilation context is captured now, because the callbacks run later and must restore
      // it.
      IModuleReferenceResolveContext context = CompilationContextCookie.GetContext();
      new CurrentItemsEvaluator(this.myLifetime, this.myShellLocks, (() => this.EvaluateCurrentItems(prefix, this.myIdentifierMatchingStyle, this.ActiveFilters)), currentItems =>
      {
        // A null result means the evaluation produced nothing, and the shown list is left as it
        // was.
        if (currentItems == null)
          return;
        this.myCurrentItems = currentItems;
        this.myCurrentItemsPrefix = prefix;
        using (CompilationContextCookie.GetOrCreate(context))
          this.ShowCurrentItems(this.Options.NarrowList, canPreserveSelection | this.mySelectionWasChangedWithKeys);
      }, () =>
      {
        // Retry check: if the tracker is gone or the prefix moved on, this evaluation is
        // abandoned, since a newer prefix change will have started its own.
        using (ReadLockCookie readLockCookie = ReadLockCookie.Create())
        {
          if (this.myPrefixTracker == null)
            return;
          LookupItemAcceptanceContext? itemAcceptanceContext = this.myPrefixTracker.GetItemAcceptanceContext();
          if (!itemAcceptanceContext.HasValue || itemAcceptanceContext.Value.Prefix != prefix)
            return;
        }
        using (CompilationContextCookie.GetOrCreate(context))
          this.UpdateCurrentItemsAsync(prefix, canPreserveSelection | this.mySelectionWasChangedWithKeys);
      }, this, () => this.myInterruptCurrentItemsEvaluation).DoStart();
    }

    /// <summary>
    /// Brings the items up to date synchronously when they were evaluated for a different prefix
    /// than the current one.
    /// </summary>
    public override void WaitForCurrentItems()
    {
      if (this.myCurrentItemsPrefix == this.myCurrentPrefix)
        return;
      // Setting the flag marks a running background evaluation as superseded, so its interrupt
      // handler does not restart it.
      this.myInterruptCurrentItemsEvaluation = true;
      this.UpdateCurrentItems(false, true);
    }

    /// <summary>
    /// Pushes myCurrentItems, or every stored item when the list is not narrowed, into the window
    /// and then restores or recomputes the selection.
    /// </summary>
    private void ShowCurrentItems(bool updateSize, bool preserveSelection = false, IList<ICompletionListFilter> filters = null, ObservableCollection<ILookupOption> options = null)
    {
      // A window whose lookup was detached on close has nothing left to update.
      if (this.myWindow.Lookup == null)
        return;
      this.myBeforeShownItemsUpdated(this, this.myCurrentItems.Items);
      if (this.IsClosed)
        return;
      LookupSelection lookupSelection = this.GetSelection();
      // With NarrowList off the window gets every stored item that passes the filters, each with
      // its match result against the evaluated prefix, not just the matching ones.
      IEnumerable<Pair<ILookupItem, MatchingResult>> matchingResults = !this.Options.NarrowList ? this.GetNotNarrowedItems() : this.myCurrentItems.Items;
      ReadLockCookie readLockCookie = ReadLockCookie.Create();
      try
      {
        string prefix = this.Prefix;
        // A prefix of digits only, such as "42", is probably a number literal, so focus becomes
        // soft and Enter does not force a completion.
        if (prefix.Length > 0 && prefix.All<char>(new Func<char, bool>(char.IsDigit)))
          this.Options.FocusBehaviour = LookupFocusBehaviour.Soft;
        Logger.Assert(matchingResults != null, "myCurrentLookupItems != null");
        // The update cookie groups the filter, option and list changes into one window update.
        using (this.myWindow.CreateUpdateCookie())
        {
          var highlightAddedItems = mySettingsStore.GetValue((LookupWindowSettingsKey t) => t.HighlightAddedItems);
          if (filters != null)
            this.myWindow.ShowFiltersNoResize(filters);
          if (options != null && options.Count > 0)
            this.myWindow.ShowOptionsNoResize(options);
          this.myWindow.SetList(matchingResults.AsList<Pair<ILookupItem, MatchingResult>>(), updateSize, this.TextControl, highlightAddedItems);
          // Setting the list can close the lookup, and selection must not be touched after that.
          if (this.IsClosed)
            return;
          // A non-empty previous selection is restored when requested; otherwise the strategy
          // picks one, and it counts as preserved when it equals the old one.
          if (preserveSelection && !lookupSelection.IsEmpty)
          {
            this.SetSelection(lookupSelection, true);
          }
          else
          {
            LookupSelection selection = this.GetSelection(lookupSelection);
            this.SetSelection(selection, selection.Equals(lookupSelection));
          }
        }
      }
      finally
      {
        readLockCookie.Dispose();
      }
    }

    /// <summary>
    /// Returns every stored item that passes the active filters, each paired with its match against
    /// the prefix the current items were evaluated for, or against an empty prefix before any
    /// evaluation.
    /// </summary>
    private List<Pair<ILookupItem, MatchingResult>> GetNotNarrowedItems()
    {
      PrefixMatcher matcher = new PrefixMatcher(this.myCurrentItemsPrefix ?? string.Empty, this.myIdentifierMatchingStyle);
      return this.myItemsByLocation.SelectMany<KeyValuePair<ItemsLocation, IList<ILookupItem>>, ILookupItem>(a => a.Value).Where<ILookupItem>(item =>
      {
        // With filters, an item stays if some shown filter accepts it or some hidden filter
        // rejects it; with shown A and hidden B, an item rejected by both stays through B, while
        // one rejected by A and accepted by B is dropped.
        if (this.ActiveFilters.Count != 0)
          return this.ActiveFilters.Any<ICompletionListFilter>(f =>
          {
            if (f.State != CompletionListFilterState.shown || !f.Accepts(item))
              return f.State == CompletionListFilterState.hidden && !f.Accepts(item);
            return true;
          });
        return true;
      }).Select<ILookupItem, Pair<ILookupItem, MatchingResult>>(item => Pair.Of<ILookupItem, MatchingResult>(item, LookupBase.Match(item, matcher, this.myIdentifierMatchingStyle, this.myTextControl))).ToList<Pair<ILookupItem, MatchingResult>>();
    }

    /// <summary>
    /// Computes the selection after a refresh; its kind comes from UseSoftFocus and the item from
    /// the closest match or the selection strategy.
    /// </summary>
    private LookupSelection GetSelection(LookupSelection previousSelection)
    {
      bool softFocus = this.UseSoftFocus();
      LookupItemAcceptanceContext? itemAcceptanceContext = this.myPrefixTracker.GetItemAcceptanceContext();
      // Without an acceptance context the selection is cleared.
      if (!itemAcceptanceContext.HasValue)
        return new LookupSelection();
      LookupSelectionKind selectionKind = softFocus ? LookupSelectionKind.Soft : LookupSelectionKind.Hard;
      // When the list is not narrowed and nothing matched a non-empty prefix, the closest item is
      // selected so the user still sees the nearest candidate.
      if (!this.Options.NarrowList && !this.myCurrentItems.Items.Any<Pair<ILookupItem, MatchingResult>>() && ((LookupItemAcceptanceContext) itemAcceptanceContext).Prefix.Length > 0)
        return new LookupSelection(this.myCurrentItems.GetClosestItem(), selectionKind);
      // The previous item is kept, but with the newly decided focus kind.
      previousSelection = new LookupSelection(previousSelection.Item, selectionKind);
      if (this.mySelectionStrategy == null)
        return previousSelection;
      return this.mySelectionStrategy.GetSelection(this.myCurrentItems, previousSelection, selectionKind);
    }

    private bool UseSoftFocus()
    {
      IEnumerable<Pair<ILookupItem, MatchingResult>> items = this.myCurrentItems.Items;
      // Soft focus applies when it is forced, when a full list has no matches, when the prefix is
      // empty under SoftOnPrefixReset, or after the first prefix change under SoftOnPrefixChange.
      if (this.Options.FocusBehaviour == LookupFocusBehaviour.Soft || !this.Options.NarrowList && !items.Any<Pair<ILookupItem, MatchingResult>>() || (this.Options.FocusBehaviour == LookupFocusBehaviour.SoftOnPrefixReset && this.Prefix.Length == 0 || this.Options.FocusBehaviour == LookupFocusBehaviour.SoftOnPrefixChange && !this.myShowingFirstTime))
        return true;
      return false;
    }

    /// <summary>
    /// Reacts to the tracker's change event by recomputing prefix state, focus and items; the work
    /// runs before the current command finishes, through the reentrancy guard at extra high
    /// priority.
    /// </summary>
    private void PrefixChanged(object sender, EventArgs e)
    {
      this.myCommandProcessor.ExecuteBeforeCurrentCommandFinished(() => this.myShellLocks.ReentrancyGuard.ExecuteOrQueue("Lookup.PrefixChanged", () =>
      {
        // The lookup may have closed between the event and the queued work.
        if (this.IsClosed)
          return;
        this.myShowingFirstTime = false;
        using (ReadLockCookie readLockCookie = ReadLockCookie.Create())
        {
          using (CompilationContextCookie.GetOrCreate(this.myTextControl.GetContext(this.mySolution)))
          {
            Action onSuccess = () =>
            {
              // An invalid or missing tracker means the edit left the completion range, so the
              // lookup closes.
              if (this.myPrefixTracker == null || !this.myPrefixTracker.IsValid)
              {
                this.Close();
              }
              else
              {
                LookupItemAcceptanceContext? itemAcceptanceContext = this.myPrefixTracker.GetItemAcceptanceContext();
                if (itemAcceptanceContext.HasValue)
                {
                  LookupItemAcceptanceContext acceptanceContext = itemAcceptanceContext.Value;
                  string prefix = acceptanceContext.Prefix;
                  // A prefix of digits and dots only, such as "1.5", looks like a number, so focus
                  // becomes soft.
                  if (prefix != string.Empty && prefix.All<char>(c => char.IsDigit(c) || c == '.'))
                    this.Options.FocusBehaviour = LookupFocusBehaviour.Soft;
                  // Under soft focus behaviours a hard selection is turned soft as soon as the
                  // prefix changes.
                  if (this.Options.FocusBehaviour == LookupFocusBehaviour.SoftOnPrefixChange || this.Options.FocusBehaviour == LookupFocusBehaviour.Soft)
                  {
                    LookupSelection selection = this.GetSelection();
                    if (selection.Kind == LookupSelectionKind.Hard)
                      this.SetSelection(new LookupSelection(selection.Item, LookupSelectionKind.Soft), true);
                  }
                  // An automatic completion closes when the prefix becomes empty after having been
                  // non-empty or never set, for example after backspacing over all typed
                  // characters.
                  if (prefix.Length == 0)
                  {
                    if (this.myCurrentPrefix == null || this.myCurrentPrefix.Length > 0)
                    {
                      if (this.Options.IsAutomaticCompletion)
                        this.Close();
                    }
                  }
                  // An unchanged prefix needs no re-evaluation.
                  if (this.myCurrentPrefix == prefix)
                    return;
                  // Dynamic lookups ask the session manager to run completion again for the new
                  // prefix.
                  if (this.Options.IsDynamic)
                  {
                    ICodeCompletionSessionManager completionSessionManager = this.Solution.GetComponent<ICodeCompletionSessionManager>();
                    completionSessionManager.ReRunSession(this.TextControl, this.Solution, this.Options.FocusBehaviour);
                    this.myCurrentPrefix = acceptanceContext.Prefix;
                  }
                  this.myCurrentPrefix = prefix;
                }
                bool prefixChange = true;
                // With no current prefix the items are brought up to date synchronously instead of
                // in the background.
                if (string.IsNullOrEmpty(this.myCurrentPrefix))
                {
                  this.WaitForCurrentItems();
                  prefixChange = false;
                }
                this.UpdateCurrentItems(prefixChange, false);
              }
            };
            // Dynamic lookups commit all documents first; if that times out, the whole handler is
            // queued again with the same arguments.
            if (!this.Options.IsDynamic)
            {
              onSuccess();
            }
            else
            {
              Action onTimeout = () => myShellLocks.Queue("Retry prefix changed", () => this.PrefixChanged(sender, e));
              this.mySolution.GetPsiServices().Files.CommitAllDocumentsAsync(onSuccess, onTimeout);
            }
          }
        }
      }, TaskPriority.ExtraHigh));
    }

    /// <summary>
    /// Passed as a delegate to the feature settings, which decide whether to use this stored
    /// sorting.
    /// </summary>
    private LookupListSorting ReadLookupListSorting()
    {
      return mySettingsStore.GetValue((CodeCompletionSettingsKey key) => key.LookupListSorting);
    }

    /// <summary>
    /// Runs an item evaluation as an interruptable read activity and hands the result to the
    /// consume callback, or calls the interrupt callback when it is interrupted.
    /// </summary>
    private class CurrentItemsEvaluator : InterruptableReadActivity
    {
      private readonly Func<FilteredLookupItems> myCalculate;
      private readonly Action<FilteredLookupItems> myConsume;
      private readonly Action myOnInterrupt;
      private readonly Lookup myLookup;
      private FilteredLookupItems myLookupItems;

      public CurrentItemsEvaluator(Lifetime lifetime, IShellLocks shellLocks, Func<FilteredLookupItems> calculate, Action<FilteredLookupItems> consume, Action onInterrupt, Lookup lookup, Func<bool> checkForInterrupt = null)
        : base(lifetime, shellLocks, checkForInterrupt)
      {
        myLookup = lookup;
        myCalculate = calculate;
        myConsume = consume;
        myOnInterrupt = onInterrupt;
      }

      protected override void Start()
      {
      }

      /// <summary>
      /// The calculation runs in the work phase and the result is kept for Finish.
      /// </summary>
      protected override void Work()
      {
        myLookupItems = myCalculate();
      }

      /// <summary>
      /// Delivers the stored result, which can be null, to the consume callback.
      /// </summary>
      protected override void Finish()
      {
        myConsume(myLookupItems);
      }

      protected override string ThreadName
      {
        get { return "EvaluateCurrentItems"; }
      }

      /// <summary>
      /// When the lookup itself asked for the interruption to evaluate synchronously, no retry is
      /// started.
      /// </summary>
      protected override void OnInterrupt()
      {
        if (myLookup.InterruptCurrentItemsEvaluation)
          return;
        myOnInterrupt();
      }
    }
  }
}
