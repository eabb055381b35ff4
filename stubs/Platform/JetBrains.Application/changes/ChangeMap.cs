// Stand-in for the IDE platform's change manager (JetBrains.Application.changes.ChangeMap): the changes of one
// notification, by provider.
using System.Collections.Generic;

namespace JetBrains.Application.changes
{
  public class ChangeMap
  {
    private readonly Dictionary<IChangeProvider, object> myChanges = new Dictionary<IChangeProvider, object>();

    public ChangeMap(IChangeProvider provider, object change)
    {
      myChanges[provider] = change;
    }

    /// <summary>The provider's change, if it is of the type; else null.</summary>
    public T GetChange<T>(IChangeProvider provider) where T : class => myChanges.TryGetValue(provider, out var change) ? change as T : null;
  }
}
