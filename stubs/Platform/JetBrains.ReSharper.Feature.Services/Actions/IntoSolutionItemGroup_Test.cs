// Stand-in for the IDE's unit-test menus (JetBrains.ReSharper.Feature.Services.Actions.IntoSolutionItemGroup_Test): the
// test commands of the solution explorer's context menu. Plain marker.
namespace JetBrains.ReSharper.Feature.Services.Actions
{
  public class IntoSolutionItemGroup_Test
  {
  }
}
