using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Value identity of one StackFrame entry in the storages; ids are compared by their number.
  /// </summary>
  public struct StackFrameId : IEquatable<StackFrameId>
  {
    private readonly long myValue;

    public StackFrameId(long value)
    {
      myValue = value;
    }

    public bool Equals(StackFrameId other) => myValue == other.myValue;
    public override bool Equals(object obj) => obj is StackFrameId other && Equals(other);
    public override int GetHashCode() => myValue.GetHashCode();
    public override string ToString() => myValue.ToString();

    public static bool operator ==(StackFrameId left, StackFrameId right) => left.myValue == right.myValue;
    public static bool operator !=(StackFrameId left, StackFrameId right) => left.myValue != right.myValue;
  }
}
