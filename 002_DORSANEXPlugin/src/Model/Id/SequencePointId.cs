using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one SequencePoint entry in the storages; ids are compared by their number.
  /// </summary>
  public struct SequencePointId : IEquatable<SequencePointId>
  {
    private readonly long myValue;

    public SequencePointId(long value)
    {
      myValue = value;
    }

    public bool Equals(SequencePointId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is SequencePointId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(SequencePointId left, SequencePointId right) => left.myValue == right.myValue;
    public static bool operator !=(SequencePointId left, SequencePointId right) => left.myValue != right.myValue;
  }
}
