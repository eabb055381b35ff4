using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Method entry in the storages; ids are compared by their number.
  /// </summary>
  public struct MethodId : IEquatable<MethodId>
  {
    private readonly long myValue;

    public MethodId(long value)
    {
      myValue = value;
    }

    public bool Equals(MethodId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is MethodId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(MethodId left, MethodId right) => left.myValue == right.myValue;
    public static bool operator !=(MethodId left, MethodId right) => left.myValue != right.myValue;
  }
}
