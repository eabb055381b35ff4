// Stand-in for the maker's utility library (JetBrains.Util.StructWrapper): a value type boxed in a class, for places
// that take classes only (data-context values).
namespace JetBrains.Util
{
  public sealed class StructWrapper<T> where T : struct
  {
    public StructWrapper(T value)
    {
      Value = value;
    }

    public T Value { get; }

    public static implicit operator StructWrapper<T>(T value) => new StructWrapper<T>(value);

    /// <summary>Null for no value.</summary>
    public static implicit operator StructWrapper<T>(T? value) => value.HasValue ? new StructWrapper<T>(value.Value) : null;

    public override string ToString() => Value.ToString();
  }
}
