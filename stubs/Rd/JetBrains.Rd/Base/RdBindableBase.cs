// Stand-in for the maker's protocol library (IRdBindable, RdBindableBase): a model node that is identified
// (gets an RdId) and bound under a parent (gets a location and the protocol). Children are either listed in
// BindableChildren (identified by mixing the parent's id with their name) or, in the older generated form, bound
// in an Init override and identified in an Identify(IIdentities) override.
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Lifetimes;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Base
#else
namespace JetBrains.Rd.Base
#endif
{
  public interface IRdBindable : IRdDynamic, IPrintable
  {
    RdId RdId { get; set; }
    void Bind(Lifetime lifetime, IRdDynamic parent, string name);
    void Identify(IIdentities identities, RdId id);
  }

  public abstract class RdBindableBase : IRdBindable
  {
    protected readonly List<KeyValuePair<string, object>> BindableChildren = new List<KeyValuePair<string, object>>();

    public RdId RdId { get; set; }
    public string Location { get; private set; } = "<unbound>";
    public IRdDynamic Parent { get; private set; }
    public IProtocol Proto => Parent?.Proto;
    public bool IsBound => Parent != null;
    protected Lifetime BindLifetime { get; private set; } = Lifetime.Terminated;

    public virtual void Bind(Lifetime lifetime, IRdDynamic parent, string name)
    {
      if (Parent != null)
        throw new InvalidOperationException($"{GetType().Name} is already bound at {Location}");
      Parent = parent;
      Location = parent.Location.Length == 0 ? name : parent.Location + "." + name;
      BindLifetime = lifetime;
      lifetime.OnTermination(() => Parent = null);
      foreach (var child in BindableChildren)
        ForEachBindable(child, (bindable, name2) => bindable.Bind(lifetime, this, name2));
      Init(lifetime);
    }

    protected virtual void Init(Lifetime lifetime)
    {
    }

    public virtual void Identify(IIdentities identities, RdId id)
    {
      RdId = id;
      foreach (var child in BindableChildren)
        ForEachBindable(child, (bindable, name) => bindable.Identify(identities, id.Mix("." + name)));
      Identify(identities);
    }

    /// <summary>The older generated form identifies its members here.</summary>
    public virtual void Identify(IIdentities identities)
    {
    }

    public virtual void Print(PrettyPrinter printer) => printer.Print(GetType().Name + " (" + RdId + ")");

    public override string ToString() => GetType().Name + " at " + Location;

    private static void ForEachBindable(KeyValuePair<string, object> child, Action<IRdBindable, string> action)
    {
      if (child.Value is IRdBindable bindable)
        action(bindable, child.Key);
      else if (child.Value is IEnumerable items)
      {
        var index = 0;
        foreach (var item in items)
        {
          if (item is IRdBindable element) action(element, child.Key + "[" + index + "]");
          index++;
        }
      }
    }
  }

  public static class RdBindableEx
  {
    public static void BindEx(this IRdBindable me, Lifetime lifetime, IRdDynamic parent, string name) => me?.Bind(lifetime, parent, name);

    /// <summary>Gives a member a new id unless it has one (a static id, or one read from the wire).</summary>
    public static void IdentifyEx(this IRdBindable me, IIdentities identities)
    {
      if (me == null) return;
      me.Identify(identities, me.RdId.IsNil ? identities.Next(RdId.Nil) : me.RdId);
    }

    public static T Static<T>(this T me, long id) where T : IRdBindable
    {
      me.RdId = new RdId(id);
      return me;
    }

    public static T WithId<T>(this T me, RdId id) where T : IRdBindable
    {
      me.RdId = id;
      return me;
    }

    /// <summary>Identifies a value that is about to be sent, if it is a protocol node without an id.</summary>
    public static void IdentifyValue(object value, IIdentities identities)
    {
      if (value is IRdBindable bindable && bindable.RdId.IsNil)
        bindable.Identify(identities, identities.Next(RdId.Nil));
    }
  }
}
