// Stand-in for the IDE platform's named-value pattern (JetBrains.Application.ConvertableEnumPattern): a value
// known by its name; two values with the same name are equal.
using System;

namespace JetBrains.Application
{
  public abstract class ConvertableEnumPattern<T> : IEquatable<ConvertableEnumPattern<T>> where T : ConvertableEnumPattern<T>
  {
    protected ConvertableEnumPattern(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public bool Equals(ConvertableEnumPattern<T> other) => !ReferenceEquals(other, null) && string.Equals(Name, other.Name, StringComparison.Ordinal);
    public override bool Equals(object obj) => Equals(obj as ConvertableEnumPattern<T>);
    public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    public static bool operator ==(ConvertableEnumPattern<T> a, ConvertableEnumPattern<T> b) => ReferenceEquals(a, b) || !ReferenceEquals(a, null) && a.Equals(b);
    public static bool operator !=(ConvertableEnumPattern<T> a, ConvertableEnumPattern<T> b) => !(a == b);
    public override string ToString() => Name;
  }
}
