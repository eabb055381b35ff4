// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters.CompletionListFilterState).
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters
{
  public enum CompletionListFilterState
  {
    none,
    shown,
    hidden
  }
}
