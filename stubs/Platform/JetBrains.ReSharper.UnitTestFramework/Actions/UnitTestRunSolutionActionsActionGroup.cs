// Stand-in for the IDE's unit-test menus
// (JetBrains.ReSharper.UnitTestFramework.Actions.UnitTestRunSolutionActionsActionGroup): the commands that run all
// tests of the solution. Plain marker.
namespace JetBrains.ReSharper.UnitTestFramework.Actions
{
  public class UnitTestRunSolutionActionsActionGroup
  {
  }
}
