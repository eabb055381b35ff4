// Stand-in for the IDE platform's component model (JetBrains.Application.Components.ComponentContainerEx): asking a
// container for a component that may be absent.
using System;

namespace JetBrains.Application.Components
{
  public static class ComponentContainerEx
  {
    /// <summary>The component of the type, or null when the container has none.</summary>
    public static T TryGetComponent<T>(this IComponentContainer container) where T : class
    {
      try
      {
        return container.GetComponent<T>();
      }
      catch (InvalidOperationException)
      {
        return null;
      }
    }
  }
}
