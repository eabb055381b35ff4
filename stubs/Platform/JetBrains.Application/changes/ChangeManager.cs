// Stand-in for the IDE platform's change notifications (JetBrains.Application.changes.ChangeManager): tells listeners
// of changes of the project model and documents. Plain: holds no listeners.
namespace JetBrains.Application.changes
{
  public class ChangeManager
  {
  }
}
