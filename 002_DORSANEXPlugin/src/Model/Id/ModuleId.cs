using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Module entry in the storages; ids are compared and ordered by their number.
  /// </summary>
  public struct ModuleId : IEquatable<ModuleId>, IComparable<ModuleId>
  {
    private readonly long myValue;

    public ModuleId(long value)
    {
      myValue = value;
    }

    public bool Equals(ModuleId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is ModuleId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public int CompareTo(ModuleId other) => myValue.CompareTo(other.myValue);
    public override string ToString() => myValue.ToString();

    public static bool operator ==(ModuleId left, ModuleId right) => left.myValue == right.myValue;
    public static bool operator !=(ModuleId left, ModuleId right) => left.myValue != right.myValue;
    public static bool operator <(ModuleId left, ModuleId right) => left.myValue < right.myValue;
    public static bool operator >(ModuleId left, ModuleId right) => left.myValue > right.myValue;
    public static explicit operator int(ModuleId id) => checked((int) id.myValue);
    public static explicit operator long(ModuleId id) => id.myValue;
  }
}
