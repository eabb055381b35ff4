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

    public override string ToString() => Value.ToString();
  }
}
