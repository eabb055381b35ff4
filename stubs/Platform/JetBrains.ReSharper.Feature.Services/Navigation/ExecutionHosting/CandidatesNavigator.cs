// Stand-in for the IDE's navigation
// (JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting.CandidatesNavigator): lets the user choose among
// several targets of a navigation. Plain: holds nothing.
namespace JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting
{
  public class CandidatesNavigator
  {
  }
}
