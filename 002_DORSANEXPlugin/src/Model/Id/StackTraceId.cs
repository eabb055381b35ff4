using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one StackTrace entry in the storages; ids are compared by their number.
  /// </summary>
  public struct StackTraceId : IEquatable<StackTraceId>
  {
    private readonly long myValue;

    public StackTraceId(long value)
    {
      myValue = value;
    }

    public bool Equals(StackTraceId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is StackTraceId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(StackTraceId left, StackTraceId right) => left.myValue == right.myValue;
    public static bool operator !=(StackTraceId left, StackTraceId right) => left.myValue != right.myValue;
  }
}
