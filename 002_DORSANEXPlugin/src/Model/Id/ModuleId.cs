using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Module entry in the storages; ids are compared by their number.
  /// </summary>
  public struct ModuleId : IEquatable<ModuleId>
  {
    private readonly long myValue;

    public ModuleId(long value)
    {
      myValue = value;
    }

    public bool Equals(ModuleId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is ModuleId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(ModuleId left, ModuleId right) => left.myValue == right.myValue;
    public static bool operator !=(ModuleId left, ModuleId right) => left.myValue != right.myValue;
  }
}
