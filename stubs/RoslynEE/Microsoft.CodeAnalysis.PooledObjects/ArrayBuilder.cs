// Stand-in for a Roslyn internal (Microsoft.CodeAnalysis.PooledObjects.ArrayBuilder): a list that ends as an
// immutable array.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Microsoft.CodeAnalysis.PooledObjects
{
  public sealed class ArrayBuilder<T> : List<T>
  {
    public static ArrayBuilder<T> GetInstance() => new ArrayBuilder<T>();

    public ImmutableArray<T> ToImmutable() => this.ToImmutableArray();
  }
}
