// Stand-in for the IDE's unit-test menus
// (JetBrains.ReSharper.UnitTestFramework.Session.Actions.UnitTestSessionRunAllActionGroup): the run-all commands of a
// unit-test session. Plain marker.
namespace JetBrains.ReSharper.UnitTestFramework.Session.Actions
{
  public class UnitTestSessionRunAllActionGroup
  {
  }
}
