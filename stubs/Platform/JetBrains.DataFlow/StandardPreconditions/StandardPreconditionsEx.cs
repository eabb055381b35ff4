// Stand-in for the maker's data-flow library (JetBrains.DataFlow.StandardPreconditions): preconditions on a property
// (written on one thread; written only with a token), and writing a value for a lifetime. Plain: the preconditions are
// not checked; a value set for a lifetime gives way to the one before when the lifetime ends.
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow.StandardPreconditions
{
  public static class StandardPreconditionsEx
  {
    public static IProperty<T> EnsureThisThread<T>(this IProperty<T> property) => property;

    public static IProperty<T> EnsureReadonly<T>(this IProperty<T> property, ReadonlyToken token) => property;

    public static void SetValue<T>(this IProperty<T> property, Lifetime lifetime, T value, ReadonlyToken token)
    {
      var previous = property.Value;
      property.Value = value;
      lifetime.OnTermination(() => property.Value = previous);
    }
  }
}
