using System;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// A 64-bit hash kept with a stored issue; the default value means none was computed.
  /// </summary>
  public struct Hash : IEquatable<Hash>
  {
    public Hash(long value)
    {
      Value = value;
    }

    public long Value { get; }

    public bool Equals(Hash other) => Value == other.Value;
    public override bool Equals(object obj) => obj is Hash other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => Value.ToString("X16");
  }
}
