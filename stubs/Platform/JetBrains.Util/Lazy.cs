// Stand-in for the maker's utility library (JetBrains.Util.Lazy): factory of System.Lazy values.
using System;

namespace JetBrains.Util
{
  public static class Lazy
  {
    /// <summary>A lazy value that is already known.</summary>
    public static Lazy<T> Of<T>(T value) => new Lazy<T>(() => value);

    /// <summary>A lazy value made by the factory when first read.</summary>
    public static Lazy<T> Of<T>(Func<T> factory, bool isThreadSafe) => new Lazy<T>(factory, isThreadSafe);
  }
}
