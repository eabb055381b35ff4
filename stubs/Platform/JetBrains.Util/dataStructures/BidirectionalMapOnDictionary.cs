// Stand-in for the maker's utility library (JetBrains.Util.dataStructures.BidirectionalMapOnDictionary): a one-to-one
// map that looks up both ways.
using System.Collections;
using System.Collections.Generic;

namespace JetBrains.Util.dataStructures
{
  public class BidirectionalMapOnDictionary<TLeft, TRight> : IEnumerable<KeyValuePair<TLeft, TRight>>
  {
    private readonly Dictionary<TLeft, TRight> myLeftToRight = new Dictionary<TLeft, TRight>();
    private readonly Dictionary<TRight, TLeft> myRightToLeft = new Dictionary<TRight, TLeft>();

    /// <summary>Throws when either side is mapped already.</summary>
    public void Add(TLeft left, TRight right)
    {
      myRightToLeft.Add(right, left);
      myLeftToRight.Add(left, right);
    }

    public TRight GetRightByLeft(TLeft left) => myLeftToRight[left];

    public TLeft GetLeftByRight(TRight right) => myRightToLeft[right];

    public bool TryGetRightByLeft(TLeft left, out TRight right) => myLeftToRight.TryGetValue(left, out right);

    public bool TryGetLeftByRight(TRight right, out TLeft left) => myRightToLeft.TryGetValue(right, out left);

    public IEnumerator<KeyValuePair<TLeft, TRight>> GetEnumerator() => myLeftToRight.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
