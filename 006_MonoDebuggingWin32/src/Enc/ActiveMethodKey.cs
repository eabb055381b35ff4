/*
 * Identifies one active method on one thread by module version id, method token and thread id. It
 * also supplies a comparer that checks those three fields, so the struct can serve as a dictionary
 * key.
 */
using System;
using System.Collections.Generic;

namespace Mono.Debugging.Win32.Enc
{
  public readonly struct ActiveMethodKey
  {
    public Guid Mvid { get; }
    public int MethodToken { get; }
    public int ThreadId { get; }

    public ActiveMethodKey(Guid mvid, int methodToken, int threadId)
    {
      Mvid = mvid;
      MethodToken = methodToken;
      ThreadId = threadId;
    }

    internal sealed class EqualityComparer : IEqualityComparer<ActiveMethodKey>
    {
      public bool Equals(ActiveMethodKey x, ActiveMethodKey y)
      {
        return x.Mvid.Equals(y.Mvid) && x.MethodToken == y.MethodToken && x.ThreadId == y.ThreadId;
      }

      public int GetHashCode(ActiveMethodKey obj)
      {
        unchecked
        {
          var hashCode = obj.Mvid.GetHashCode();
          // Multiplying by the prime 397 before each XOR makes field order matter, so swapped
          // token and thread values usually hash differently. The unchecked block lets the product
          // wrap around instead of throwing on overflow.
          hashCode = (hashCode * 397) ^ obj.MethodToken;
          hashCode = (hashCode * 397) ^ obj.ThreadId;
          return hashCode;
        }
      }

      public static IEqualityComparer<ActiveMethodKey> Instance { get; } = new EqualityComparer();
    }
  }
}
