// Stand-in for the IDE platform's optional component (JetBrains.Application.Components.Optional): holds a value
// that may be absent.
namespace JetBrains.Application.Components
{
  public struct Optional<T> where T : class
  {
    public Optional(T value)
    {
      CanBeNull = value;
    }

    public T CanBeNull { get; }

    public bool HasValue => CanBeNull != null;
  }
}
