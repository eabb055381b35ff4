// Stand-in for the maker's lifetime library (a lifetime of its own that ends when it is disposed; it converts to the
// lifetime).
using System;

namespace JetBrains.Lifetimes
{
  public sealed class TransientLifetime : IDisposable
  {
    private readonly LifetimeDefinition myDefinition;

    public TransientLifetime(string id)
    {
      myDefinition = new LifetimeDefinition {Id = id};
    }

    public static implicit operator Lifetime(TransientLifetime transientLifetime) => transientLifetime.myDefinition.Lifetime;

    public void Dispose() => myDefinition.Terminate();
  }
}
