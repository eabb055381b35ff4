// Stand-in for the IDE platform's named-value pattern (JetBrains.Application.ConvertableEnumPattern): a value
// known by its name; two values with the same name are equal, and FromString finds the first value made with a name.
using System;

namespace JetBrains.Application
{
  public abstract class ConvertableEnumPattern<T> : IEquatable<ConvertableEnumPattern<T>> where T : ConvertableEnumPattern<T>
  {
    private static readonly System.Collections.Generic.Dictionary<string, T> ourValues = new System.Collections.Generic.Dictionary<string, T>();

    protected ConvertableEnumPattern(string name)
    {
      Name = name;
      if (name != null && this is T value)
        lock (ourValues)
          if (!ourValues.ContainsKey(name))
            ourValues[name] = value;
    }

    public string Name { get; }

    public bool Equals(ConvertableEnumPattern<T> other) => !ReferenceEquals(other, null) && string.Equals(Name, other.Name, StringComparison.Ordinal);
    public override bool Equals(object obj) => Equals(obj as ConvertableEnumPattern<T>);
    public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    public static bool operator ==(ConvertableEnumPattern<T> a, ConvertableEnumPattern<T> b) => ReferenceEquals(a, b) || !ReferenceEquals(a, null) && a.Equals(b);
    public static bool operator !=(ConvertableEnumPattern<T> a, ConvertableEnumPattern<T> b) => !(a == b);
    public override string ToString() => Name;

    /// <summary>The first value made with the name, or null when none was made.</summary>
    public static T FromString(string name)
    {
      if (name == null) return null;
      lock (ourValues)
        return ourValues.TryGetValue(name, out var value) ? value : null;
    }
  }
}
