// Stand-in for the IDE's context navigation (JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
// .INavigationExecutionHost): what shows a navigation's results. Plain marker.
namespace JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
{
  public interface INavigationExecutionHost
  {
  }
}
