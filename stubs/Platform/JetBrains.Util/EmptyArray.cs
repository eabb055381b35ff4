// Stand-in for the maker's utility library (JetBrains.Util.EmptyArray): a shared empty array of each type.
namespace JetBrains.Util
{
  public static class EmptyArray<T>
  {
    public static readonly T[] Instance = new T[0];
  }

  public static class EmptyArray
  {
    public static T[] GetInstance<T>() => EmptyArray<T>.Instance;
  }
}
