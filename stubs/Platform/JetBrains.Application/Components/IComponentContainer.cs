// Stand-in for the IDE platform's component model (JetBrains.Application.Components.IComponentContainer,
// ComponentContainer): a container handing out components by type. Plain: it holds the components given to it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Application.Components
{
  public interface IComponentContainer
  {
    /// <summary>Throws when there is no component of the type.</summary>
    T GetComponent<T>();
  }

  public class ComponentContainer : IComponentContainer
  {
    private readonly List<object> myComponents = new List<object>();

    public void Register(object component)
    {
      lock (myComponents) myComponents.Add(component);
    }

    public T GetComponent<T>()
    {
      lock (myComponents)
      {
        var found = myComponents.OfType<T>().ToArray();
        if (found.Length == 0)
          throw new InvalidOperationException($"No component {typeof(T)}");
        return found[found.Length - 1];
      }
    }

    public IReadOnlyList<object> GetAllComponents()
    {
      lock (myComponents) return myComponents.ToArray();
    }

    /// <summary>The component of the type, or null.</summary>
    public T TryGetComponent<T>() where T : class
    {
      lock (myComponents) return myComponents.OfType<T>().LastOrDefault();
    }
  }
}
