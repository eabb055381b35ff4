using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one Issue entry in the storages; ids are compared by their number.
  /// </summary>
  public struct IssueId : IEquatable<IssueId>
  {
    private readonly long myValue;

    public IssueId(long value)
    {
      myValue = value;
    }

    public bool Equals(IssueId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is IssueId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(IssueId left, IssueId right) => left.myValue == right.myValue;
    public static bool operator !=(IssueId left, IssueId right) => left.myValue != right.myValue;
  }
}
