// Stand-in for the maker's lifetime library (JetBrains.Lifetimes.OuterLifetime): a parent lifetime, given as a
// lifetime or as its definition, under which nested definitions are made.
namespace JetBrains.Lifetimes
{
  public readonly struct OuterLifetime
  {
    private readonly Lifetime myLifetime;

    private OuterLifetime(Lifetime lifetime)
    {
      myLifetime = lifetime;
    }

    public static implicit operator OuterLifetime(Lifetime lifetime) => new OuterLifetime(lifetime);

    public static implicit operator OuterLifetime(LifetimeDefinition definition) => new OuterLifetime(definition.Lifetime);

    /// <summary>A definition that ends with the outer lifetime, or earlier by its own Terminate.</summary>
    public static LifetimeDefinition Define(OuterLifetime outer) => new LifetimeDefinition(outer.myLifetime);
  }
}
