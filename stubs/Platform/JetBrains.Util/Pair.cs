// Stand-in for the maker's utility library (JetBrains.Util.Pair): two values as one.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public struct Pair<TFirst, TSecond>
  {
    /// <summary>Both values the defaults of their types.</summary>
    public static readonly Pair<TFirst, TSecond> Empty = default(Pair<TFirst, TSecond>);

    public readonly TFirst First;
    public readonly TSecond Second;

    public Pair(TFirst first, TSecond second)
    {
      First = first;
      Second = second;
    }

    public override bool Equals(object obj) =>
      obj is Pair<TFirst, TSecond> other &&
      EqualityComparer<TFirst>.Default.Equals(First, other.First) &&
      EqualityComparer<TSecond>.Default.Equals(Second, other.Second);

    public override int GetHashCode() =>
      (EqualityComparer<TFirst>.Default.GetHashCode(First) * 397) ^ EqualityComparer<TSecond>.Default.GetHashCode(Second);

    public void Deconstruct(out TFirst first, out TSecond second)
    {
      first = First;
      second = Second;
    }

    public override string ToString() => "(" + First + ", " + Second + ")";
  }

  public static class Pair
  {
    public static Pair<TFirst, TSecond> Of<TFirst, TSecond>(TFirst first, TSecond second) => new Pair<TFirst, TSecond>(first, second);
  }
}
