using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Document entry in the storages; ids are compared and ordered by their number.
  /// </summary>
  public struct DocumentId : IEquatable<DocumentId>, IComparable<DocumentId>
  {
    private readonly long myValue;

    public DocumentId(long value)
    {
      myValue = value;
    }

    public bool Equals(DocumentId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is DocumentId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public int CompareTo(DocumentId other) => myValue.CompareTo(other.myValue);
    public override string ToString() => myValue.ToString();

    public static bool operator ==(DocumentId left, DocumentId right) => left.myValue == right.myValue;
    public static bool operator !=(DocumentId left, DocumentId right) => left.myValue != right.myValue;
    public static bool operator <(DocumentId left, DocumentId right) => left.myValue < right.myValue;
    public static bool operator >(DocumentId left, DocumentId right) => left.myValue > right.myValue;
    public static explicit operator int(DocumentId id) => checked((int) id.myValue);
    public static explicit operator long(DocumentId id) => id.myValue;
  }
}
