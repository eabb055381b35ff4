// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.LookupItemInsertType): a completed
// item replaces the typed prefix only (insert) or the whole identifier at the caret (replace).
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems
{
  public enum LookupItemInsertType
  {
    Insert,
    Replace
  }
}
