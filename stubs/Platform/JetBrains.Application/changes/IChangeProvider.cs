// Stand-in for the IDE platform's change manager (JetBrains.Application.changes.IChangeProvider, IChangeMap): a source
// of changes, which hears the changes of what it depends on; the changes of one notification, by where they happened.

namespace JetBrains.Application.changes
{
  public interface IChangeProvider
  {
    /// <summary>Hears the changes of the sources it depends on; what it returns is its own change, or null.</summary>
    object Execute(IChangeMap changeMap);
  }

  public interface IChangeMap
  {
    T GetChange<T>(object source) where T : class;
  }
}
