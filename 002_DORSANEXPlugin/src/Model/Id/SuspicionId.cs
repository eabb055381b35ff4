using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Suspicion entry in the storages; ids are compared by their number.
  /// </summary>
  public struct SuspicionId : IEquatable<SuspicionId>
  {
    private readonly long myValue;

    public SuspicionId(long value)
    {
      myValue = value;
    }

    public bool Equals(SuspicionId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is SuspicionId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(SuspicionId left, SuspicionId right) => left.myValue == right.myValue;
    public static bool operator !=(SuspicionId left, SuspicionId right) => left.myValue != right.myValue;
    public static explicit operator int(SuspicionId id) => checked((int) id.myValue);
  }
}
