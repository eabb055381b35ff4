// Stand-in for the IDE's unit-test menus
// (JetBrains.ReSharper.UnitTestFramework.Actions.UnitTestRunFromContextActionGroup): the run-from-context commands.
// Plain marker.
namespace JetBrains.ReSharper.UnitTestFramework.Actions
{
  public class UnitTestRunFromContextActionGroup
  {
  }
}
