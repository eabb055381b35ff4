using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.dotCover.Shared.LightContainer
{
  /// <summary>
  /// Holds the components registered in it; what it lacks it asks its parent for. The component registered last wins.
  /// </summary>
  public class LightContainer : ILightContainer
  {
    private readonly List<object> myComponents = new List<object>();
    private readonly LightContainer myParent;

    public LightContainer(LightContainer parent = null)
    {
      myParent = parent;
    }

    public void Register(object component)
    {
      lock (myComponents) myComponents.Add(component);
    }

    public T GetComponent<T>() =>
      TryGetComponent(typeof(T), out var component) ? (T) component : throw new InvalidOperationException($"No component {typeof(T)}");

    public bool TryGetComponent(Type type, out object component)
    {
      lock (myComponents)
        component = myComponents.LastOrDefault(type.IsInstanceOfType);
      if (component != null) return true;
      component = null;
      return myParent != null && myParent.TryGetComponent(type, out component);
    }
  }
}
