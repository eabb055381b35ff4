// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.LookupHighlightingTracker): highlights the range the
// selected item would replace, for a lifetime. Plain: the range is kept, not drawn.
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public class LookupHighlightingTracker
  {
    private readonly Lifetime myLifetime;
    private readonly ContextTracker myTracker;

    public LookupHighlightingTracker(Lifetime lifetime, ITextControl textControl, ILookupItem item, ContextTracker tracker,
      IShellLocks shellLocks, IDocumentMarkupManager documentMarkupManager)
    {
      myLifetime = lifetime;
      myTracker = tracker;
      Item = item;
    }

    public ILookupItem Item { get; }

    /// <summary>The highlighted range while the lifetime lives.</summary>
    public TextRange? HighlightedRange { get; private set; }

    public void StartHighlighting()
    {
      HighlightedRange = myTracker.GetItemAcceptanceContext()?.ReplaceRange;
      myLifetime.OnTermination(() => HighlightedRange = null);
    }
  }
}
