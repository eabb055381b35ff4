// Stand-in for the maker's data-flow library (JetBrains.DataFlow properties): a value that raises its change
// to the handlers advised on it while their lifetimes live.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public class PropertyChangedEventArgs<T>
  {
    public PropertyChangedEventArgs(bool hasOld, T old, T @new)
    {
      HasOld = hasOld;
      Old = old;
      New = @new;
    }

    public bool HasOld { get; }
    public T Old { get; }
    public bool HasNew => true;
    public T New { get; }
  }

  public interface IProperty<T>
  {
    string Id { get; }
    T Value { get; set; }
    ISignal<PropertyChangedEventArgs<T>> Change { get; }
  }

  public class Property<T> : IProperty<T>
  {
    private readonly Signal<PropertyChangedEventArgs<T>> myChange;
    private T myValue;
    private bool myHasValue;

    public Property(string id)
    {
      Id = id;
      myChange = new Signal<PropertyChangedEventArgs<T>>(id + "::Change");
    }

    public Property(string id, T value) : this(id)
    {
      Value = value;
    }

    public Property(Lifetime lifetime, string id)
    {
      Id = id;
      myChange = new Signal<PropertyChangedEventArgs<T>>(lifetime, id + "::Change");
    }

    public Property(Lifetime lifetime, string id, T value) : this(lifetime, id)
    {
      myValue = value;
      myHasValue = true;
    }

    public string Id { get; }

    public ISignal<PropertyChangedEventArgs<T>> Change => myChange;

    /// <summary>Setting an equal value raises nothing.</summary>
    public T Value
    {
      get => myValue;
      set
      {
        if (myHasValue && EqualityComparer<T>.Default.Equals(myValue, value)) return;
        var args = new PropertyChangedEventArgs<T>(myHasValue, myValue, value);
        myValue = value;
        myHasValue = true;
        myChange.Fire(args);
      }
    }

    public override string ToString() => Id + " = " + myValue;
  }

  public static class PropertyEx
  {
    /// <summary>Calls the handler with the current value now and with each new value while the lifetime lives.</summary>
    public static void Advise<T>(this IProperty<T> property, Lifetime lifetime, Action<T> handler)
    {
      if (!lifetime.IsAlive) return;
      property.Change.Advise(lifetime, args => handler(args.New));
      handler(property.Value);
    }

    /// <summary>Calls the handler with each change while the lifetime lives.</summary>
    public static void Advise_HasNew<T>(this IProperty<T> property, Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler)
    {
      property.Change.Advise(lifetime, args => { if (args.HasNew) handler(args); });
    }

    /// <summary>Calls the handler with each change of a property, given by its change signal, while the lifetime lives.</summary>
    public static void Advise_HasNew<T>(this ISignal<PropertyChangedEventArgs<T>> change, Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler)
    {
      change.Advise(lifetime, args => { if (args.HasNew) handler(args); });
    }

    public static void SetValue<T>(this IProperty<T> property, T value) => property.Value = value;

    /// <summary>Calls the handler each time the property has the given value (now too) while the lifetime lives.</summary>
    public static void When<T>(this IProperty<T> property, Lifetime lifetime, T value, Action<T> handler)
    {
      property.Advise(lifetime, v => { if (EqualityComparer<T>.Default.Equals(v, value)) handler(v); });
    }
  }
}
