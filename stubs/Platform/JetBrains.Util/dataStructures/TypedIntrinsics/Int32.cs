// Stand-in for the maker's utility library (JetBrains.Util.dataStructures.TypedIntrinsics.Int32): an int tagged
// with what it counts, so that lines and columns are not mixed up.
using System;

namespace JetBrains.Util.dataStructures.TypedIntrinsics
{
  public struct Int32<TTag> : IEquatable<Int32<TTag>>, IComparable<Int32<TTag>>
  {
    private readonly int myValue;

    private Int32(int value)
    {
      myValue = value;
    }

    public static explicit operator Int32<TTag>(int value) => new Int32<TTag>(value);
    public static explicit operator int(Int32<TTag> value) => value.myValue;

    public bool Equals(Int32<TTag> other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is Int32<TTag> other && Equals(other);
    public override int GetHashCode() => myValue;
    public int CompareTo(Int32<TTag> other) => myValue.CompareTo(other.myValue);
    public override string ToString() => myValue.ToString();
  }
}
