// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.ILookupWindowManager): makes
// lookups on text controls and keeps the current one.
using System;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.CodeCompletion;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;
using JetBrains.ReSharper.Feature.Services.Lookup.FeatureSuggestion;
using JetBrains.TextControl;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public interface ILookupWindowManager
  {
    ILookup CurrentLookup { get; set; }

    bool IsShowing { get; }

    /// <summary>Whether edits made outside the lookup are allowed while it is open.</summary>
    bool IsExternalDocumentChangeAllowed { get; }

    IDisposable GetExternalDocumentChangeCookie();

    ILookup CreateLookup(ITextControl textControl, TextRange textRange, ILookupItemsSource lookupItems, ISolution solution,
      LookupWindowOptions windowOptions, ISpecificCompletionSorter sorter = null);

    void UpdateLookup(ILookup lookup, ILookupItemsSource lookupItems, LookupWindowOptions windowOptions, TextRange range,
      RichTextBlock[] completionType, CodeCompletionType[] completionTypes);

    void HideLookup();

    void ShowProgressAnimation();

    void HideProgressAnimation();

    void ShowFeatureSuggestion(ICodeCompletionFeatureSuggestion featureSuggestion);

    event EventHandler AfterLookupWindowShown;
    event EventHandler BeforeLookupWindowShown;
    event EventHandler LookupWindowClosed;
  }
}
