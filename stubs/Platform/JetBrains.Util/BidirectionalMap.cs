// Stand-in for the maker's utility library (JetBrains.Util.BidirectionalMap): a one-to-one map that is read from
// either side.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public class BidirectionalMap<TLeft, TRight>
  {
    private readonly Dictionary<TLeft, TRight> myRightByLeft = new Dictionary<TLeft, TRight>();
    private readonly Dictionary<TRight, TLeft> myLeftByRight = new Dictionary<TRight, TLeft>();

    public ICollection<TLeft> LeftKeys => myRightByLeft.Keys;
    public ICollection<TRight> RightKeys => myLeftByRight.Keys;

    /// <summary>Maps the two to each other, dropping what either was mapped to before.</summary>
    public void SetMapping(TLeft left, TRight right)
    {
      RemoveLeft(left);
      RemoveRight(right);
      myRightByLeft[left] = right;
      myLeftByRight[right] = left;
    }

    public bool TryGetRightByLeft(TLeft left, out TRight right) => myRightByLeft.TryGetValue(left, out right);
    public TRight GetRightByLeft(TLeft left) => myRightByLeft[left];
    public TLeft GetLeftByRight(TRight right) => myLeftByRight[right];
    public bool TryGetLeftByRight(TRight right, out TLeft left) => myLeftByRight.TryGetValue(right, out left);
    public bool ContainsRight(TRight right) => myLeftByRight.ContainsKey(right);

    public bool RemoveLeft(TLeft left)
    {
      if (!myRightByLeft.TryGetValue(left, out var right)) return false;
      myRightByLeft.Remove(left);
      myLeftByRight.Remove(right);
      return true;
    }

    public bool RemoveRight(TRight right)
    {
      if (!myLeftByRight.TryGetValue(right, out var left)) return false;
      myLeftByRight.Remove(right);
      myRightByLeft.Remove(left);
      return true;
    }
  }
}
