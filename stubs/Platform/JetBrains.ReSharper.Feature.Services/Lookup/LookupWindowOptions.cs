// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.LookupWindowOptions): how a
// lookup shows and completes its items. Plain: a data object that keeps what it is given.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupSessionOptions;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public class LookupWindowOptions
  {
    public IList<ICompletionListFilter> Filters { get; set; } = new List<ICompletionListFilter>();
    public ObservableCollection<ILookupOption> Options { get; set; } = new ObservableCollection<ILookupOption>();

    /// <summary>Only the items that match the prefix are listed (else every item, the matching ones marked).</summary>
    public bool NarrowList { get; set; } = true;

    public LookupFocusBehaviour FocusBehaviour { get; set; } = LookupFocusBehaviour.Hard;
    public bool IsAutomaticCompletion { get; set; }
    public bool IsDynamic { get; set; }
    public bool IsEmpty { get; set; }
    public bool ShowParameterInfo { get; set; }
    public bool HighlightReplaceRange { get; set; }
    public LookupItemInsertType TabInsertType { get; set; } = LookupItemInsertType.Replace;
    public LookupItemInsertType EnterInsertType { get; set; } = LookupItemInsertType.Insert;
    public ItemsLocation ItemsLocation { get; set; } = ItemsLocation.InRelevanceList;
    public bool InitialPrefixIsShortest { get; set; }
    public bool DisallowChangesAfterInitialOffset { get; set; }
  }
}
