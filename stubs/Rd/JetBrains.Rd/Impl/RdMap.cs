// Stand-in for the maker's protocol library (RdMap): a viewable map whose puts and removes, made on either side,
// are applied on the other (a message is 0, key, value for a put and 1, key for a remove); a value that is a
// protocol node is identified and bound under the map while its entry lives.
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Impl
#endif
{
  public class RdMap<TK, TV> : RdReactiveBase, IViewableMap<TK, TV>
  {
    private readonly ViewableMap<TK, TV> myMap = new ViewableMap<TK, TV>();
    private readonly Dictionary<TK, LifetimeDefinition> myValueLifetimes = new Dictionary<TK, LifetimeDefinition>();
    private readonly CtxReadDelegate<TK> myReadKey;
    private readonly CtxWriteDelegate<TK> myWriteKey;
    private readonly CtxReadDelegate<TV> myReadValue;
    private readonly CtxWriteDelegate<TV> myWriteValue;

    public RdMap(CtxReadDelegate<TK> readKey, CtxWriteDelegate<TK> writeKey, CtxReadDelegate<TV> readValue, CtxWriteDelegate<TV> writeValue)
    {
      myReadKey = readKey;
      myWriteKey = writeKey;
      myReadValue = readValue;
      myWriteValue = writeValue;
    }

    private void Put(TK key, TV value, bool received)
    {
      if (myMap.TryGetValue(key, out var old) && EqualityComparer<TV>.Default.Equals(old, value)) return;
      if (IsBound)
      {
        BindValue(key, value);
        if (!received) Send(writer =>
        {
          writer.Write((byte) 0);
          myWriteKey(SerializationContext, writer, key);
          myWriteValue(SerializationContext, writer, value);
        });
      }
      myMap[key] = value;
    }

    private bool Delete(TK key, bool received)
    {
      if (!myMap.ContainsKey(key)) return false;
      if (IsBound && !received) Send(writer =>
      {
        writer.Write((byte) 1);
        myWriteKey(SerializationContext, writer, key);
      });
      myMap.Remove(key);
      UnbindValue(key);
      return true;
    }

    private void BindValue(TK key, TV value)
    {
      UnbindValue(key);
      if (!(value is Base.IRdBindable bindable)) return;
      RdBindableEx.IdentifyValue(value, Proto.Identities);
      var definition = new LifetimeDefinition(BindLifetime);
      myValueLifetimes[key] = definition;
      bindable.Bind(definition.Lifetime, this, "[" + key + "]");
    }

    private void UnbindValue(TK key)
    {
      if (!myValueLifetimes.TryGetValue(key, out var definition)) return;
      myValueLifetimes.Remove(key);
      definition.Terminate();
    }

    /// <summary>Entries put before binding are sent when the map is bound.</summary>
    protected override void Init(Lifetime lifetime)
    {
      base.Init(lifetime);
      foreach (var pair in new List<KeyValuePair<TK, TV>>(myMap))
      {
        BindValue(pair.Key, pair.Value);
        Send(writer =>
        {
          writer.Write((byte) 0);
          myWriteKey(SerializationContext, writer, pair.Key);
          myWriteValue(SerializationContext, writer, pair.Value);
        });
      }
    }

    public override void OnWireReceived(UnsafeReader reader) => Schedule(() =>
    {
      var kind = reader.ReadByte();
      var key = myReadKey(SerializationContext, reader);
      if (kind == 0) Put(key, myReadValue(SerializationContext, reader), true);
      else Delete(key, true);
    });

    public void Advise(Lifetime lifetime, Action<MapEvent<TK, TV>> handler) => myMap.Advise(lifetime, handler);

    public TV this[TK key]
    {
      get => myMap[key];
      set => Put(key, value, false);
    }

    public void Add(TK key, TV value)
    {
      if (myMap.ContainsKey(key)) throw new ArgumentException($"Key {key} is already in the map");
      Put(key, value, false);
    }

    public bool Remove(TK key) => Delete(key, false);

    /// <summary>Puts the entry until the lifetime ends.</summary>
    public void Add(Lifetime lifetime, TK key, TV value) => lifetime.Bracket(() => Add(key, value), () => Remove(key));

    public void Clear()
    {
      foreach (var key in new List<TK>(myMap.Keys))
        Delete(key, false);
    }

    public bool ContainsKey(TK key) => myMap.ContainsKey(key);
    public bool TryGetValue(TK key, out TV value) => myMap.TryGetValue(key, out value);
    public ICollection<TK> Keys => myMap.Keys;
    public ICollection<TV> Values => myMap.Values;
    public int Count => myMap.Count;
    public bool IsReadOnly => false;
    public void Add(KeyValuePair<TK, TV> item) => Add(item.Key, item.Value);
    public bool Contains(KeyValuePair<TK, TV> item) => myMap.Contains(item);
    public void CopyTo(KeyValuePair<TK, TV>[] array, int index) => myMap.CopyTo(array, index);
    public bool Remove(KeyValuePair<TK, TV> item) => Contains(item) && Remove(item.Key);
    public IEnumerator<KeyValuePair<TK, TV>> GetEnumerator() => myMap.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override void Print(PrettyPrinter printer)
    {
      printer.Print("RdMap (" + RdId + ") ");
      new List<KeyValuePair<TK, TV>>(myMap).PrintEx(printer);
    }

    public static RdMap<TK, TV> Read(SerializationCtx ctx, UnsafeReader reader, CtxReadDelegate<TK> readKey, CtxWriteDelegate<TK> writeKey, CtxReadDelegate<TV> readValue, CtxWriteDelegate<TV> writeValue) =>
      new RdMap<TK, TV>(readKey, writeKey, readValue, writeValue).WithId(RdId.Read(reader));

    public static void Write(SerializationCtx ctx, UnsafeWriter writer, RdMap<TK, TV> value) => value.RdId.Write(writer);
  }
}
