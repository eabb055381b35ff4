// Stand-in for the maker's viewable-collections library (JetBrains.Collections.Viewable properties): a value
// whose handlers see the current value and every change; View gives each value a lifetime that ends with it.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.Collections.Viewable
{
  public interface IReadonlyProperty<out T> : ISource<T>
  {
    T Value { get; }
    bool HasValue { get; }
    ISource<T> Change { get; }
  }

  public interface IViewableProperty<T> : IReadonlyProperty<T>
  {
    new T Value { get; set; }
  }

  public class ViewableProperty<T> : IViewableProperty<T>
  {
    private readonly Signal<T> myChange = new Signal<T>();
    private T myValue;

    public ViewableProperty()
    {
    }

    public ViewableProperty(T value)
    {
      myValue = value;
      HasValue = true;
    }

    public bool HasValue { get; private set; }

    public ISource<T> Change => myChange;

    /// <summary>Setting an equal value raises nothing.</summary>
    public T Value
    {
      get => myValue;
      set
      {
        if (HasValue && EqualityComparer<T>.Default.Equals(myValue, value)) return;
        myValue = value;
        HasValue = true;
        myChange.Fire(value);
      }
    }

    public void Advise(Lifetime lifetime, Action<T> handler)
    {
      if (!lifetime.IsAlive) return;
      myChange.Advise(lifetime, handler);
      if (HasValue) handler(myValue);
    }

    public override string ToString() => HasValue ? Convert.ToString(myValue) : "<not set>";
  }

  public static class PropertyEx
  {
    /// <summary>Calls the handler for each value with a lifetime that ends when the value is replaced or
    /// <paramref name="lifetime"/> ends.</summary>
    public static void View<T>(this IReadonlyProperty<T> property, Lifetime lifetime, Action<Lifetime, T> handler)
    {
      LifetimeDefinition current = null;
      lifetime.OnTermination(() => current?.Terminate());
      property.Advise(lifetime, value =>
      {
        current?.Terminate();
        current = new LifetimeDefinition(lifetime);
        handler(current.Lifetime, value);
      });
    }

    public static void ViewNotNull<T>(this IReadonlyProperty<T> property, Lifetime lifetime, Action<Lifetime, T> handler) where T : class
    {
      property.View(lifetime, (valueLifetime, value) =>
      {
        if (value != null) handler(valueLifetime, value);
      });
    }

    public static void SetValue<T>(this IViewableProperty<T> property, T value) => property.Value = value;

    public static void Set<T>(this IViewableProperty<T> property, T value) => property.Value = value;
  }
}
