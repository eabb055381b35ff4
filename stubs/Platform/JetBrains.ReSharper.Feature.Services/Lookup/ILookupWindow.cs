// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.ILookupWindow): the window that
// shows a lookup's items.
using System;
using JetBrains.ReSharper.Feature.Services.Lookup.FeatureSuggestion;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public interface ILookupWindow
  {
    ILookup Lookup { get; }

    event EventHandler WindowClose;

    void ShowProgressAnimation(bool immediately);

    void HideProgressAnimation();

    void ShowFeatureSuggestion(ICodeCompletionFeatureSuggestion featureSuggestion);
  }
}
