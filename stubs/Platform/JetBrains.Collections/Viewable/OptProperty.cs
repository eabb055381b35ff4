// Stand-in for the maker's viewable-collections library (JetBrains.Collections.Viewable.IOptProperty, OptProperty,
// Maybe): a property that may have no value yet, and a value that may be absent. Working.
namespace JetBrains.Collections.Viewable
{
  public readonly struct Maybe<T>
  {
    public Maybe(T value)
    {
      Value = value;
      HasValue = true;
    }

    public bool HasValue { get; }
    public T Value { get; }

    /// <summary>The value, or the type's default when absent.</summary>
    public T ValueOrDefault => HasValue ? Value : default(T);
  }

  public interface IOptProperty<T> : IViewableProperty<T>
  {
    Maybe<T> Maybe { get; }
  }

  public class OptProperty<T> : ViewableProperty<T>, IOptProperty<T>
  {
    public Maybe<T> Maybe => HasValue ? new Maybe<T>(Value) : default(Maybe<T>);
  }
}
