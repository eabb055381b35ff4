// Stand-in for the IDE platform's change notification (JetBrains.Application.changes.ChangeManager): the hub that tells
// the components of changes of the code. A plain component.
namespace JetBrains.Application.changes
{
  public class ChangeManager
  {
  }
}
