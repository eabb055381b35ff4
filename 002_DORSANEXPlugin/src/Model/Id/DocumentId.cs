using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Document entry in the storages; ids are compared by their number.
  /// </summary>
  public struct DocumentId : IEquatable<DocumentId>
  {
    private readonly long myValue;

    public DocumentId(long value)
    {
      myValue = value;
    }

    public bool Equals(DocumentId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is DocumentId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(DocumentId left, DocumentId right) => left.myValue == right.myValue;
    public static bool operator !=(DocumentId left, DocumentId right) => left.myValue != right.myValue;
  }
}
