using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Occurrence entry in the storages; ids are compared by their number.
  /// </summary>
  public struct OccurrenceId : IEquatable<OccurrenceId>
  {
    private readonly long myValue;

    /// <summary>
    /// The id before the first occurrence of an issue; generators never hand it out.
    /// </summary>
    public static readonly OccurrenceId Empty = default(OccurrenceId);

    public OccurrenceId(long value)
    {
      myValue = value;
    }

    public bool Equals(OccurrenceId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is OccurrenceId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(OccurrenceId left, OccurrenceId right) => left.myValue == right.myValue;
    public static bool operator !=(OccurrenceId left, OccurrenceId right) => left.myValue != right.myValue;
  }
}
