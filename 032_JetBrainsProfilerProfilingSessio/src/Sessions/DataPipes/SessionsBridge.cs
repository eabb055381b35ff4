using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Profiler.ProfilingSessions.Sessions.DataPipes
{
  public static class SessionsBridge
  {
    /// <summary>While the lifetime lives, the target holds the source's items too: added and removed as the source's are.</summary>
    public static void BridgeInto<T>(this IReadonlyCollectionEvents<T> source, Lifetime lifetime, ListEvents<T> target) =>
      source.View(lifetime, item => target.Add(item), item => target.Remove(item));
  }
}
