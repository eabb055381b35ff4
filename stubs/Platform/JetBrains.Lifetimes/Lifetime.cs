// Stand-in for the maker's lifetime library (JetBrains.Lifetimes.Lifetime): a view of a LifetimeDefinition;
// the default value is the eternal lifetime.
using System;

namespace JetBrains.Lifetimes
{
  public readonly struct Lifetime : IEquatable<Lifetime>
  {
    private readonly LifetimeDefinition myDefinition;

    internal Lifetime(LifetimeDefinition definition)
    {
      myDefinition = definition;
    }

    public static Lifetime Eternal => default(Lifetime);

    public static Lifetime Terminated => LifetimeDefinition.Terminated.Lifetime;

    public bool IsEternal => myDefinition == null;

    public bool IsAlive => myDefinition == null || myDefinition.IsAlive;

    public bool IsNotAlive => !IsAlive;

    public bool IsTerminated => !IsAlive;

    public void AssertIsAlive()
    {
      if (!IsAlive) throw new InvalidOperationException(this + " is not alive");
    }

    public static LifetimeDefinition Define(Lifetime parent) => new LifetimeDefinition(parent);

    public static LifetimeDefinition Define() => new LifetimeDefinition();

    /// <summary>A definition nested in the parent, named by the id; the action, if any, runs with it at once.</summary>
    public static LifetimeDefinition Define(Lifetime parent, string id, Action<LifetimeDefinition> atomicAction)
    {
      var definition = new LifetimeDefinition(parent) {Id = id};
      atomicAction?.Invoke(definition);
      return definition;
    }

    /// <summary>A nested definition named by the id.</summary>
    public static LifetimeDefinition Define(Lifetime parent, string id) => Define(parent, id, null);

    public LifetimeDefinition CreateNested() => new LifetimeDefinition(this);

    /// <summary>Runs the action when this lifetime ends; at once if it has already ended.</summary>
    public void OnTermination(Action action)
    {
      if (myDefinition == null) return;
      myDefinition.Add(action);
    }

    public void OnTermination(IDisposable disposable) => OnTermination(disposable.Dispose);

    /// <summary>Runs the action if the lifetime lives; Succeed tells whether it ran.</summary>
    public ExecuteIfAliveCookie TryExecute(Action action)
    {
      if (!IsAlive) return new ExecuteIfAliveCookie(false);
      action();
      return new ExecuteIfAliveCookie(true);
    }

    /// <summary>A token cancelled when the lifetime ends; never for the eternal lifetime.</summary>
    public static implicit operator System.Threading.CancellationToken(Lifetime lifetime) =>
      lifetime.myDefinition?.CancellationToken ?? System.Threading.CancellationToken.None;

    public void AddAction(Action action) => OnTermination(action);

    public T AddDispose<T>(T disposable) where T : IDisposable
    {
      OnTermination(disposable.Dispose);
      return disposable;
    }

    public void AddBracket(Action opening, Action closing) => Bracket(opening, closing);

    /// <summary>Runs <paramref name="opening"/> now and <paramref name="closing"/> when the lifetime ends.</summary>
    public void Bracket(Action opening, Action closing)
    {
      if (!IsAlive) return;
      opening();
      OnTermination(closing);
    }

    /// <summary>Runs <paramref name="opening"/> and registers <paramref name="closing"/> if the lifetime lives;
    /// returns whether it did.</summary>
    public ExecuteIfAliveCookie TryBracket(Action opening, Action closing)
    {
      if (!IsAlive) return new ExecuteIfAliveCookie(false);
      opening();
      OnTermination(closing);
      return new ExecuteIfAliveCookie(true);
    }

    /// <summary>Succeed tells whether the lifetime was alive when the section began.</summary>
    public ExecuteIfAliveCookie UsingExecuteIfAlive() => new ExecuteIfAliveCookie(IsAlive);

    /// <summary>A lifetime that ends when either of the two ends.</summary>
    public static Lifetime Intersect(Lifetime a, Lifetime b)
    {
      if (a.IsEternal) return b;
      if (b.IsEternal) return a;
      var definition = new LifetimeDefinition(a);
      b.OnTermination(definition.Terminate);
      return definition.Lifetime;
    }

    public Lifetime Intersect(Lifetime other) => Intersect(this, other);

    /// <summary>Runs the action with a lifetime that ends when the action returns.</summary>
    public static void Using(Action<Lifetime> action)
    {
      using (var definition = new LifetimeDefinition())
        action(definition.Lifetime);
    }

    public static T Using<T>(Func<Lifetime, T> action)
    {
      using (var definition = new LifetimeDefinition())
        return action(definition.Lifetime);
    }

    public bool Equals(Lifetime other) => ReferenceEquals(myDefinition, other.myDefinition);
    public override bool Equals(object obj) => obj is Lifetime other && Equals(other);
    public override int GetHashCode() => myDefinition?.GetHashCode() ?? 0;
    public static bool operator ==(Lifetime a, Lifetime b) => a.Equals(b);
    public static bool operator !=(Lifetime a, Lifetime b) => !a.Equals(b);

    public override string ToString() => IsEternal ? "Eternal" : myDefinition.ToString();
  }
}
