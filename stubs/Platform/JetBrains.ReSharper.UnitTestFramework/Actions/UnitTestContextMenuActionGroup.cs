// Stand-in for the IDE's unit-test menus
// (JetBrains.ReSharper.UnitTestFramework.Actions.UnitTestContextMenuActionGroup): the unit-test items of the editor's
// context menu. Plain marker.
namespace JetBrains.ReSharper.UnitTestFramework.Actions
{
  public class UnitTestContextMenuActionGroup
  {
  }
}
