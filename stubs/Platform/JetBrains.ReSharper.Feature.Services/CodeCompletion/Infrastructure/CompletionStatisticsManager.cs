// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.CompletionStatisticsManager):
// usage statistics of completion. Plain: nothing is recorded.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public class CompletionStatisticsManager : ICompletionStatisticsManager
  {
    public void LookupWindowIsShown()
    {
    }
  }
}
