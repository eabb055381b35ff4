// Stand-in for the maker's data-flow library (JetBrains.DataFlow collection events: IReadonlyCollectionEvents,
// IListEvents, ListEvents, IDictionaryEvents, DictionaryEvents, AddRemoveEventArgs, PropertyId): collections that
// raise an event for each item added or removed. A handler advised on AddRemove first gets the items already there
// as acknowledging adds and, when its lifetime ends, the items still there as acknowledging removes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.DataFlow
{
  public class PropertyId<T>
  {
    public PropertyId(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }

  public class AddRemoveEventArgs<T>
  {
    public AddRemoveEventArgs(AddRemove action, T value, bool isAcknowledging)
    {
      Action = action;
      Value = value;
      IsAcknowledging = isAcknowledging;
    }

    public AddRemove Action { get; }
    public T Value { get; }
    public bool IsAcknowledging { get; }
    public bool IsAdding => Action == AddRemove.Add;
    public bool IsRemoving => Action == AddRemove.Remove;

    /// <summary>Where in a list the value was added or removed; -1 where not told.</summary>
    public int Index { get; set; } = -1;

    public override string ToString() => $"{Action} {Value}" + (IsAcknowledging ? " (acknowledging)" : "");
  }

  public interface IReadonlyCollectionEvents<T> : IEnumerable<T>
  {
    int Count { get; }
    ISignal<AddRemoveEventArgs<T>> AddRemove { get; }
  }

  public interface IListEvents<T> : IList<T>, IReadonlyCollectionEvents<T>
  {
    new int Count { get; }
  }

  /// <summary>A list that only its owner, who holds its read-only token, may change.</summary>
  public interface IReadonlyListEvents<T> : IReadonlyCollectionEvents<T>
  {
    T this[int index] { get; }
  }

  public interface IDictionaryEvents<TKey, TValue> : IDictionary<TKey, TValue>, IReadonlyCollectionEvents<KeyValuePair<TKey, TValue>>
  {
    new int Count { get; }
  }

  /// <summary>The AddRemove signal of a collection; see the file comment for what a handler gets.</summary>
  internal sealed class CollectionAddRemoveSignal<T> : ISignal<AddRemoveEventArgs<T>>
  {
    private readonly Signal<AddRemoveEventArgs<T>> mySignal;
    private readonly Func<T[]> mySnapshot;
    private readonly bool myAcknowledge;

    public CollectionAddRemoveSignal(Lifetime lifetime, string id, Func<T[]> snapshot, bool acknowledge = true)
    {
      mySignal = new Signal<AddRemoveEventArgs<T>>(lifetime, id);
      mySnapshot = snapshot;
      myAcknowledge = acknowledge;
    }

    public string Id => mySignal.Id;

    public void Fire(AddRemoveEventArgs<T> value) => mySignal.Fire(value);

    public void Advise(Lifetime lifetime, Action<AddRemoveEventArgs<T>> handler)
    {
      if (!lifetime.IsAlive) return;
      mySignal.Advise(lifetime, handler);
      if (!myAcknowledge) return;
      foreach (var item in mySnapshot())
        handler(new AddRemoveEventArgs<T>(Collections.Viewable.AddRemove.Add, item, true));
      lifetime.OnTermination(() =>
      {
        foreach (var item in mySnapshot().Reverse())
          handler(new AddRemoveEventArgs<T>(Collections.Viewable.AddRemove.Remove, item, true));
      });
    }
  }

  public class ListEvents<T> : IListEvents<T>, ICollectionEvents<T>, IReadonlyListEvents<T>
  {
    private readonly object myLock = new object();
    private readonly List<T> myItems = new List<T>();
    private readonly CollectionAddRemoveSignal<T> myAddRemove;
    private object myReadonlyToken;

    public ListEvents() : this(Lifetime.Eternal, nameof(ListEvents<T>))
    {
    }

    public ListEvents(string id) : this(Lifetime.Eternal, id)
    {
    }

    public ListEvents(Lifetime lifetime, string id)
    {
      Id = id;
      myAddRemove = new CollectionAddRemoveSignal<T>(lifetime, id + "::AddRemove", () => { lock (myLock) return myItems.ToArray(); });
    }

    public string Id { get; }

    public ISignal<AddRemoveEventArgs<T>> AddRemove => myAddRemove;

    public int Count
    {
      get { lock (myLock) return myItems.Count; }
    }

    public bool IsReadOnly => false;

    public T this[int index]
    {
      get { lock (myLock) return myItems[index]; }
      set
      {
        T old;
        lock (myLock)
        {
          old = myItems[index];
          myItems[index] = value;
        }
        myAddRemove.Fire(new AddRemoveEventArgs<T>(Collections.Viewable.AddRemove.Remove, old, false));
        myAddRemove.Fire(new AddRemoveEventArgs<T>(Collections.Viewable.AddRemove.Add, value, false));
      }
    }

    /// <summary>From now on only the calls given the token change the list.</summary>
    public ListEvents<T> EnsureReadonly(object readonlyToken)
    {
      myReadonlyToken = readonlyToken;
      return this;
    }

    public void Add(T item, object readonlyToken) => Insert(Count, item, readonlyToken);

    public bool Remove(T item, object readonlyToken)
    {
      CheckToken(readonlyToken);
      return RemoveItem(item);
    }

    private void CheckToken(object readonlyToken)
    {
      if (myReadonlyToken != readonlyToken) throw new InvalidOperationException(Id + " is read-only");
    }

    public void Add(T item) => Insert(Count, item);

    public void Insert(int index, T item) => Insert(index, item, null);

    private void Insert(int index, T item, object readonlyToken)
    {
      CheckToken(readonlyToken);
      lock (myLock)
      {
        index = Math.Min(index, myItems.Count);
        myItems.Insert(index, item);
      }
      myAddRemove.Fire(new AddRemoveEventArgs<T>(Collections.Viewable.AddRemove.Add, item, false) { Index = index });
    }

    public bool Remove(T item)
    {
      CheckToken(null);
      return RemoveItem(item);
    }

    private bool RemoveItem(T item)
    {
      int index;
      lock (myLock)
      {
        index = myItems.IndexOf(item);
        if (index < 0) return false;
        myItems.RemoveAt(index);
      }
      myAddRemove.Fire(new AddRemoveEventArgs<T>(Collections.Viewable.AddRemove.Remove, item, false) { Index = index });
      return true;
    }

    public void RemoveAt(int index)
    {
      T item;
      lock (myLock)
      {
        item = myItems[index];
        myItems.RemoveAt(index);
      }
      myAddRemove.Fire(new AddRemoveEventArgs<T>(Collections.Viewable.AddRemove.Remove, item, false) { Index = index });
    }

    /// <summary>Removes every item the predicate accepts; returns how many.</summary>
    public int RemoveAll(Predicate<T> predicate)
    {
      T[] removed;
      lock (myLock)
      {
        removed = myItems.Where(item => predicate(item)).ToArray();
        myItems.RemoveAll(predicate);
      }
      foreach (var item in removed)
        myAddRemove.Fire(new AddRemoveEventArgs<T>(Collections.Viewable.AddRemove.Remove, item, false));
      return removed.Length;
    }

    public void Clear() => RemoveAll(_ => true);

    public bool Contains(T item)
    {
      lock (myLock) return myItems.Contains(item);
    }

    public int IndexOf(T item)
    {
      lock (myLock) return myItems.IndexOf(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      lock (myLock) myItems.CopyTo(array, arrayIndex);
    }

    public IEnumerator<T> GetEnumerator()
    {
      T[] items;
      lock (myLock) items = myItems.ToArray();
      return ((IEnumerable<T>) items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString() => $"{Id} ({Count})";
  }

  public class DictionaryEvents<TKey, TValue> : IDictionaryEvents<TKey, TValue>
  {
    private readonly object myLock = new object();
    private readonly IDictionary<TKey, TValue> myStorage;
    private readonly CollectionAddRemoveSignal<KeyValuePair<TKey, TValue>> myAddRemove;
    private readonly bool myFireOnReplace;
    private readonly ILogger myLogger;

    public DictionaryEvents(Lifetime lifetime, string id)
      : this(lifetime, new PropertyId<KeyValuePair<TKey, TValue>>(id), new Dictionary<TKey, TValue>(), true, true, null)
    {
    }

    /// <param name="storage">The dictionary the items are kept in, with its key comparer.</param>
    /// <param name="fireOnReplace">Whether setting the value of a present key raises a remove and an add.</param>
    /// <param name="acknowledgeOnAdvise">Whether a new handler gets the present items (see the file comment).</param>
    /// <param name="logger">Where changes are traced, if anywhere.</param>
    public DictionaryEvents(Lifetime lifetime, PropertyId<KeyValuePair<TKey, TValue>> id, IDictionary<TKey, TValue> storage,
      bool fireOnReplace, bool acknowledgeOnAdvise, ILogger logger)
    {
      Id = id.Name;
      myStorage = storage;
      myFireOnReplace = fireOnReplace;
      myLogger = logger;
      myAddRemove = new CollectionAddRemoveSignal<KeyValuePair<TKey, TValue>>(lifetime, Id + "::AddRemove",
        () => { lock (myLock) return myStorage.ToArray(); }, acknowledgeOnAdvise);
    }

    public string Id { get; }

    public ISignal<AddRemoveEventArgs<KeyValuePair<TKey, TValue>>> AddRemove => myAddRemove;

    public int Count
    {
      get { lock (myLock) return myStorage.Count; }
    }

    public bool IsReadOnly => false;

    public ICollection<TKey> Keys
    {
      get { lock (myLock) return myStorage.Keys.ToArray(); }
    }

    public ICollection<TValue> Values
    {
      get { lock (myLock) return myStorage.Values.ToArray(); }
    }

    public TValue this[TKey key]
    {
      get { lock (myLock) return myStorage[key]; }
      set
      {
        bool replaced;
        TValue old;
        lock (myLock)
        {
          replaced = myStorage.TryGetValue(key, out old);
          myStorage[key] = value;
        }
        if (replaced && !myFireOnReplace) return;
        if (replaced) Fire(AddRemove_Remove, new KeyValuePair<TKey, TValue>(key, old));
        Fire(AddRemove_Add, new KeyValuePair<TKey, TValue>(key, value));
      }
    }

    private const Collections.Viewable.AddRemove AddRemove_Add = Collections.Viewable.AddRemove.Add;
    private const Collections.Viewable.AddRemove AddRemove_Remove = Collections.Viewable.AddRemove.Remove;

    private void Fire(Collections.Viewable.AddRemove action, KeyValuePair<TKey, TValue> pair)
    {
      myLogger?.Trace("{0}: {1} {2}", Id, action, pair.Key);
      myAddRemove.Fire(new AddRemoveEventArgs<KeyValuePair<TKey, TValue>>(action, pair, false));
    }

    public void Add(TKey key, TValue value)
    {
      lock (myLock) myStorage.Add(key, value);
      Fire(AddRemove_Add, new KeyValuePair<TKey, TValue>(key, value));
    }

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    public bool Remove(TKey key)
    {
      TValue value;
      lock (myLock)
      {
        if (!myStorage.TryGetValue(key, out value)) return false;
        myStorage.Remove(key);
      }
      Fire(AddRemove_Remove, new KeyValuePair<TKey, TValue>(key, value));
      return true;
    }

    public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

    public bool ContainsKey(TKey key)
    {
      lock (myLock) return myStorage.ContainsKey(key);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
      lock (myLock) return myStorage.TryGetValue(key, out value);
    }

    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
      lock (myLock) return myStorage.Contains(item);
    }

    public void Clear()
    {
      foreach (var key in Keys)
        Remove(key);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
      lock (myLock) myStorage.CopyTo(array, arrayIndex);
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
      KeyValuePair<TKey, TValue>[] items;
      lock (myLock) items = myStorage.ToArray();
      return ((IEnumerable<KeyValuePair<TKey, TValue>>) items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString() => $"{Id} ({Count})";
  }

  public static class CollectionEventsEx
  {
    /// <summary>Calls the handler for each item there and each item added, with a lifetime that ends when the item
    /// is removed or the given lifetime ends.</summary>
    public static void ForEachItem<T>(this IReadonlyCollectionEvents<T> collection, Lifetime lifetime, Action<Lifetime, T> handler)
    {
      var itemLifetimes = new List<KeyValuePair<T, LifetimeDefinition>>();
      collection.AddRemove.Advise(lifetime, args =>
      {
        if (args.IsAdding)
        {
          var definition = new LifetimeDefinition(lifetime);
          lock (itemLifetimes) itemLifetimes.Add(new KeyValuePair<T, LifetimeDefinition>(args.Value, definition));
          handler(definition.Lifetime, args.Value);
          return;
        }

        LifetimeDefinition removed = null;
        lock (itemLifetimes)
        {
          var index = itemLifetimes.FindIndex(pair => EqualityComparer<T>.Default.Equals(pair.Key, args.Value));
          if (index >= 0)
          {
            removed = itemLifetimes[index].Value;
            itemLifetimes.RemoveAt(index);
          }
        }
        removed?.Terminate();
      });
    }
  }
}
