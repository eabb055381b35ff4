/*
 * Wraps a long storage id with value equality and ordering. The default id has the value 0.
 */
using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Session entry in the storages; ids are compared and ordered by their number.
  /// </summary>
  public struct SessionId : IEquatable<SessionId>
  {
    private readonly long myValue;

    public SessionId(long value)
    {
      myValue = value;
    }

    public bool Equals(SessionId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is SessionId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(SessionId left, SessionId right) => left.myValue == right.myValue;
    public static bool operator !=(SessionId left, SessionId right) => left.myValue != right.myValue;
    public static bool operator <(SessionId left, SessionId right) => left.myValue < right.myValue;
    public static bool operator >(SessionId left, SessionId right) => left.myValue > right.myValue;
    /// <summary>
    /// The conversion is checked. A value outside the int range, such as 3000000000, throws
    /// OverflowException instead of wrapping to a negative number.
    /// </summary>
    public static explicit operator int(SessionId id) => checked((int) id.myValue);
  }
}
