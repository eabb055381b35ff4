// Stand-in for the maker's utility library (JetBrains.Util.dataStructures.Boxed): a value type in a box, so that
// "no value" is null.
namespace JetBrains.Util.dataStructures
{
  public sealed class Boxed<T> where T : struct
  {
    public Boxed(T value)
    {
      Value = value;
    }

    public T Value { get; }

    public override string ToString() => Value.ToString();
  }
}
