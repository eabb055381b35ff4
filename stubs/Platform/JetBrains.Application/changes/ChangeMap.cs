// Stand-in for the IDE platform's change manager (JetBrains.Application.changes.ChangeMap): the changes of one
// notification, by the provider or object they happened to.
using System.Collections.Generic;

namespace JetBrains.Application.changes
{
  public class ChangeMap : IChangeMap
  {
    private readonly Dictionary<object, object> myChanges = new Dictionary<object, object>();

    public ChangeMap(object source, object change)
    {
      myChanges[source] = change;
    }

    /// <summary>The change of the provider or object, if it is of the type; else null.</summary>
    public T GetChange<T>(object source) where T : class => source != null && myChanges.TryGetValue(source, out var change) ? change as T : null;
  }
}
