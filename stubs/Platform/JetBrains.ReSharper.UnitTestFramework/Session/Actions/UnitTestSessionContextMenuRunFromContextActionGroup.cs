// Stand-in for the IDE's unit-test menus
// (JetBrains.ReSharper.UnitTestFramework.Session.Actions.UnitTestSessionContextMenuRunFromContextActionGroup): the run
// commands of a unit-test session's context menu. Plain marker.
namespace JetBrains.ReSharper.UnitTestFramework.Session.Actions
{
  public class UnitTestSessionContextMenuRunFromContextActionGroup
  {
  }
}
