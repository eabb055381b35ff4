// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupListSorting): the order of a lookup's
// list.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public enum LookupListSorting
  {
    ByRelevance,
    Alphabetically
  }
}
