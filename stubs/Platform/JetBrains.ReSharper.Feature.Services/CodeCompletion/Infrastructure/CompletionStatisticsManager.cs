// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.CompletionStatisticsManager):
// usage statistics of completion. Plain: it counts the lookup windows shown.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public class CompletionStatisticsManager : ICompletionStatisticsManager
  {
    public int LookupWindowsShown { get; private set; }

    public void LookupWindowIsShown() => LookupWindowsShown++;
  }
}
