// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.ICompletionStatisticsManager): usage statistics
// of completion.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public interface ICompletionStatisticsManager
  {
    void LookupWindowIsShown();
  }
}
