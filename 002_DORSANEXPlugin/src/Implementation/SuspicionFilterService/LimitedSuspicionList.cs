/*
 * Keeps a bounded list of suspicions placed by TotalAmount. Each one is inserted at its
 * binary-search position. Once the list grows past the limit, the entry at index limit is removed,
 * and the TotalAmount of the last remaining entry becomes a threshold. Later suspicions with a
 * smaller amount are then rejected without any search.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Util;

namespace DORSANEX.Plugin.Implementation.SuspicionFilterService
{
  public class LimitedSuspicionList
  {
    private readonly int mySuspicionCountLimit;
    private long myCurrentThreshold;

    private readonly List<Suspicion> mySuspicions = new List<Suspicion>();
    public LimitedSuspicionList (int suspicionCountLimit)
    {
      mySuspicionCountLimit = suspicionCountLimit;
      // A threshold of zero lets every non-negative amount in until the list first overflows.
      myCurrentThreshold = 0;
    }

    public void Add([NotNull] Suspicion suspicion)
    {
      if (suspicion.TotalAmount < myCurrentThreshold)
        return;

      var index = mySuspicions.BinarySearch(left => suspicion.TotalAmount.CompareTo(left.TotalAmount));
      // A negative result encodes the insertion point as its bitwise complement. For example, -3
      // becomes index 2.
      if (index < 0)
        index = -index - 1;

      mySuspicions.Insert(index, suspicion);
      if (mySuspicions.Count > mySuspicionCountLimit)
      {
        mySuspicions.RemoveAt(mySuspicionCountLimit);
        myCurrentThreshold = mySuspicions[mySuspicions.Count - 1].TotalAmount;
      }
    }

    public List<Suspicion> Suspicions => mySuspicions;
  }
}
