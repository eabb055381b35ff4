using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one MethodNameParts entry in the storages; ids are compared by their number.
  /// </summary>
  public struct MethodNamePartsId : IEquatable<MethodNamePartsId>
  {
    private readonly long myValue;

    public MethodNamePartsId(long value)
    {
      myValue = value;
    }

    public bool Equals(MethodNamePartsId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is MethodNamePartsId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(MethodNamePartsId left, MethodNamePartsId right) => left.myValue == right.myValue;
    public static bool operator !=(MethodNamePartsId left, MethodNamePartsId right) => left.myValue != right.myValue;
  }
}
