// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters.CompletionFilterIconCache): the icons of
// the filters in the lookup window. Plain: holds none.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters
{
  public class CompletionFilterIconCache
  {
  }
}
