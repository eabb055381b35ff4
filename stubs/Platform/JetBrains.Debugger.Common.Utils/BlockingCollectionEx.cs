// Stand-in for the maker's debugger utilities (JetBrains.Debugger.Common.Utils): a blocking collection bound to a
// lifetime; adding and taking are cancelled when the lifetime ends.
using System.Collections.Concurrent;
using System.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Debugger.Common.Utils
{
  public static class BlockingCollectionEx
  {
    /// <summary>The collection is marked complete and disposed when the lifetime ends.</summary>
    public static BlockingCollection<T> WithLifetime<T>(this BlockingCollection<T> collection, Lifetime lifetime)
    {
      lifetime.OnTermination(() =>
      {
        collection.CompleteAdding();
        collection.Dispose();
      });
      return collection;
    }

    public static void Add<T>(this BlockingCollection<T> collection, T item, Lifetime lifetime) => collection.Add(item, ToToken(lifetime));

    public static T Take<T>(this BlockingCollection<T> collection, Lifetime lifetime) => collection.Take(ToToken(lifetime));

    private static CancellationToken ToToken(Lifetime lifetime)
    {
      var source = new CancellationTokenSource();
      if (lifetime.IsAlive) lifetime.OnTermination(source.Cancel);
      else source.Cancel();
      return source.Token;
    }
  }
}
