// Stand-in for the IDE's context navigation (JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
// .NavigationActionGroup): the group of the "Navigate To" menu an item is listed in.
namespace JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
{
  public enum NavigationActionGroup
  {
    Blessed,
    Important,
    Other,
  }
}
