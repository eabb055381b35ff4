/*
 * Registers an Open action bound to the Enter key; the class body is empty, so all its behaviour
 * comes from RiderOpenSnapshotFromListBase.
 */
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.DotTrace.Ide.Rider.Helpers.Actions;

namespace JetBrains.DotTrace.Ide.Rider.Actions
{
  [Action("", "Open", DefaultShortcutText = "Enter", Id = 80501)]
  public class RiderOpenSnapshotFromList : RiderOpenSnapshotFromListBase
  {
  }
}
