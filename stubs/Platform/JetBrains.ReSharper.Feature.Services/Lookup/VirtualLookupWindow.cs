// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.VirtualLookupWindow): the window
// that shows a lookup's list, its selection, filters and options. Plain: nothing is drawn; it keeps the list and
// selection it is given, and showing, hiding and closing raise its events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Application.CommandProcessing;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Feature.Services.CodeCompletion;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupSessionOptions;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match;
using JetBrains.ReSharper.Feature.Services.Lookup.FeatureSuggestion;
using JetBrains.TextControl;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  /// <summary>
  /// Show works only with an attached lookup: it raises ShowBefore, then sets the offset and
  /// visibility, then raises ShowAfter. Hide, also reached through DetachLookup, raises
  /// WindowHidden only when the window is visible. Dispose acts once, while the lifetime is alive:
  /// it clears visibility and raises WindowClose before the lifetime ends, so handlers still see it
  /// alive.
  /// </summary>
  public class VirtualLookupWindow : ILookupWindow, IDisposable
  {
    private readonly LifetimeDefinition myLifetimeDefinition = new LifetimeDefinition { Id = "VirtualLookupWindow" };
    private LookupSelection mySelection;

    public VirtualLookupWindow(IMainWindow mainWindow, IActionManager actionManager, ITooltipManager tooltipManager, IShellLocks shellLocks,
      ITextControl textControl, ICommandProcessor commandProcessor, ITheming theming, CompletionFilterIconCache iconCache, int lookupHeight,
      bool cyclicSelection, bool isFeatureSuggestionEnabled)
    {
      TextControl = textControl;
      LookupHeight = lookupHeight;
      CyclicSelection = cyclicSelection;
    }

    public Lifetime Lifetime => myLifetimeDefinition.Lifetime;
    public IntPtr Handle => IntPtr.Zero;
    public ITextControl TextControl { get; }
    public int LookupHeight { get; }
    public bool CyclicSelection { get; }
    public ILookup Lookup { get; private set; }
    public bool IsVisible { get; private set; }

    /// <summary>The rows shown: each item with how it matched the prefix.</summary>
    public IList<Pair<ILookupItem, MatchingResult>> Items { get; private set; } = new List<Pair<ILookupItem, MatchingResult>>();

    public IList<ICompletionListFilter> Filters { get; private set; } = new List<ICompletionListFilter>();
    public IList<ILookupOption> Options { get; private set; } = new List<ILookupOption>();
    public bool IsProgressAnimationShown { get; private set; }
    public ICodeCompletionFeatureSuggestion FeatureSuggestion { get; private set; }
    public RichTextBlock[] CompletionType { get; private set; }

    /// <summary>The offset in the document the window is shown at.</summary>
    public int ShownAtOffset { get; private set; } = -1;

    public event EventHandler ShowBefore;
    public event EventHandler ShowAfter;
    public event EventHandler WindowHidden;
    public event EventHandler WindowClose;

    public void AttachLookup(ILookup lookup) => Lookup = lookup;

    /// <summary>The window hides when its lookup leaves it.</summary>
    public void DetachLookup()
    {
      Lookup = null;
      Hide();
    }

    public IDisposable CreateUpdateCookie() => new UpdateCookie();

    public void SetList(ICollection<Pair<ILookupItem, MatchingResult>> items, bool updateSize, ITextControl textControl, bool highlightAddedItems)
    {
      Items = items.ToList();
      // Items are compared by reference, so a selected item that is missing from the new list
      // resets the selection to empty, while an empty selection is kept as it is.
      if (mySelection.Item != null && Items.All(pair => pair.First != mySelection.Item))
        mySelection = new LookupSelection();
    }

    public void SetSelection(LookupSelection selection, bool isPreservingSelection) => mySelection = selection;

    public LookupSelection GetSelection() => mySelection;

    /// <summary>Shows the window at the offset; false when it has no lookup to show.</summary>
    public bool Show(int offset)
    {
      if (Lookup == null) return false;
      ShowBefore?.Invoke(this, EventArgs.Empty);
      ShownAtOffset = offset;
      IsVisible = true;
      ShowAfter?.Invoke(this, EventArgs.Empty);
      return true;
    }

    public void Hide()
    {
      if (!IsVisible) return;
      IsVisible = false;
      WindowHidden?.Invoke(this, EventArgs.Empty);
    }

    public void EvaluateSize(bool allowShrink)
    {
    }

    public void ShowFilters(IList<ICompletionListFilter> filters) => Filters = filters;

    public void ShowFiltersNoResize(IList<ICompletionListFilter> filters) => Filters = filters;

    public void ShowOptionsNoResize(ObservableCollection<ILookupOption> options) => Options = options;

    public void ShowProgressAnimation(bool immediately) => IsProgressAnimationShown = true;

    public void HideProgressAnimation() => IsProgressAnimationShown = false;

    public void ShowFeatureSuggestion(ICodeCompletionFeatureSuggestion featureSuggestion) => FeatureSuggestion = featureSuggestion;

    public void ShowCompletionType(RichTextBlock[] completionType, CodeCompletionType[] completionTypes) => CompletionType = completionType;

    /// <summary>Closes the window: it raises WindowClose and its lifetime ends.</summary>
    public void Dispose()
    {
      if (!myLifetimeDefinition.IsAlive) return;
      IsVisible = false;
      WindowClose?.Invoke(this, EventArgs.Empty);
      myLifetimeDefinition.Terminate();
    }

    private sealed class UpdateCookie : IDisposable
    {
      public void Dispose()
      {
      }
    }
  }
}
