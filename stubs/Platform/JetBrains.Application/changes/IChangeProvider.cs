// Stand-in for the IDE platform's change manager (JetBrains.Application.changes.IChangeProvider): a source of changes.
// Plain marker.

namespace JetBrains.Application.changes
{
  public interface IChangeProvider
  {
  }
}
