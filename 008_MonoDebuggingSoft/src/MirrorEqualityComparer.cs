/*
 * Compares debugger mirrors by their Id, so two mirror objects for one debuggee entity are equal
 * and hash alike. A null on either side never counts as equal. The non-generic subclass fixes T to
 * Mirror.
 */
using System.Collections.Generic;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft
{
  internal class MirrorEqualityComparer<T> : IEqualityComparer<T> where T : Mirror
  {
    public static MirrorEqualityComparer<T> Instance = new MirrorEqualityComparer<T>();

    public bool Equals(T x, T y)
    {
      if (x == null)
        return false;
      if (y == null)
        return false;
      return x.Id == y.Id;
    }

    public int GetHashCode(T obj)
    {
      return obj.Id.GetHashCode();
    }
  }

  internal sealed class MirrorEqualityComparer : MirrorEqualityComparer<Mirror>
  {
  }
}
