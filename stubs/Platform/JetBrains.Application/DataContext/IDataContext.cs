// Stand-in for the IDE platform's data contexts (JetBrains.Application.DataContext.IDataContext, DataConstant,
// DataContext): the data an action is invoked with, by key, and the components it can reach. Plain: a data context
// holds the data and components it is given.
using System.Collections.Generic;
using JetBrains.Application.Components;

namespace JetBrains.Application.DataContext
{
  public class DataConstant<T> where T : class
  {
    public DataConstant(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }

  public interface IDataContext
  {
    /// <summary>Null when the context has no data under the key.</summary>
    T GetData<T>(DataConstant<T> key) where T : class;

    /// <summary>Null when the context reaches no such component.</summary>
    T TryGetComponent<T>() where T : class;
  }

  public class DataContext : IDataContext
  {
    private readonly Dictionary<object, object> myData = new Dictionary<object, object>();
    private readonly ComponentContainer myComponents = new ComponentContainer();

    public DataContext Add<T>(DataConstant<T> key, T value) where T : class
    {
      myData[key] = value;
      return this;
    }

    public DataContext AddComponent(object component)
    {
      myComponents.Register(component);
      return this;
    }

    public T GetData<T>(DataConstant<T> key) where T : class => myData.TryGetValue(key, out var value) ? (T) value : null;

    public T TryGetComponent<T>() where T : class => myComponents.TryGetComponent<T>();
  }
}
