// Stand-in for the maker's data-flow library (JetBrains.DataFlow.CollectionEvents): a collection over the storage
// given to it that raises an event for each item added or removed; an item added for a lifetime is removed when it
// ends. Whether a handler advised on AddRemove first gets the items already there is the constructor's choice;
// ForEachItemFreeThreaded always visits them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public class CollectionEvents<T> : ICollectionEvents<T>
  {
    private readonly object myLock = new object();
    private readonly ICollection<T> myStorage;
    private readonly CollectionAddRemoveSignal<T> myAddRemove;
    private readonly CollectionAddRemoveSignal<T> myAcknowledgingAddRemove;

    public CollectionEvents(Lifetime lifetime, string id, ICollection<T> storage, bool acknowledgeOnAdvise = true)
    {
      Id = id;
      myStorage = storage;
      myAddRemove = new CollectionAddRemoveSignal<T>(lifetime, id + "::AddRemove", () => { lock (myLock) return myStorage.ToArray(); }, acknowledgeOnAdvise);
      myAcknowledgingAddRemove = new CollectionAddRemoveSignal<T>(lifetime, id + "::AddRemove", () => { lock (myLock) return myStorage.ToArray(); });
    }

    /// <summary>Calls the handler for each item there and each item added, with a lifetime that ends when the item is
    /// removed or the given lifetime ends; on the thread that changes the collection.</summary>
    public void ForEachItemFreeThreaded(Lifetime lifetime, Action<Lifetime, T> handler) =>
      new AcknowledgingView(this).ForEachItem(lifetime, handler);

    private sealed class AcknowledgingView : IReadonlyCollectionEvents<T>
    {
      private readonly CollectionEvents<T> myCollection;

      public AcknowledgingView(CollectionEvents<T> collection)
      {
        myCollection = collection;
      }

      public int Count => myCollection.Count;
      public ISignal<AddRemoveEventArgs<T>> AddRemove => myCollection.myAcknowledgingAddRemove;
      public IEnumerator<T> GetEnumerator() => myCollection.GetEnumerator();
      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    private void Fire(AddRemove action, T item)
    {
      var args = new AddRemoveEventArgs<T>(action, item, false);
      myAddRemove.Fire(args);
      myAcknowledgingAddRemove.Fire(args);
    }

    public string Id { get; }

    public ISignal<AddRemoveEventArgs<T>> AddRemove => myAddRemove;

    public int Count
    {
      get { lock (myLock) return myStorage.Count; }
    }

    public bool IsReadOnly => false;

    public void Add(T item)
    {
      lock (myLock) myStorage.Add(item);
      Fire(Collections.Viewable.AddRemove.Add, item);
    }

    public bool Remove(T item)
    {
      lock (myLock)
        if (!myStorage.Remove(item)) return false;
      Fire(Collections.Viewable.AddRemove.Remove, item);
      return true;
    }

    public void Clear()
    {
      foreach (var item in this.ToArray())
        Remove(item);
    }

    public bool Contains(T item)
    {
      lock (myLock) return myStorage.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      lock (myLock) myStorage.CopyTo(array, arrayIndex);
    }

    public IEnumerator<T> GetEnumerator()
    {
      T[] items;
      lock (myLock) items = myStorage.ToArray();
      return ((IEnumerable<T>) items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString() => $"{Id} ({Count})";
  }
}
