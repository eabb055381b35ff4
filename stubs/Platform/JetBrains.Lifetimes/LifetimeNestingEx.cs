// Stand-in for the maker's lifetime library (JetBrains.Lifetimes nested lifetimes by id). Working: a
// nested lifetime ends with its parent or when terminated.
namespace JetBrains.Lifetimes
{
  public static class LifetimeNestingEx
  {
    public static LifetimeDefinition CreateSubLifetimeDefinition(this Lifetime lifetime, string id) => lifetime.CreateNested();

    public static Lifetime CreateSubLifetime(this Lifetime lifetime, string id) => lifetime.CreateNested().Lifetime;
  }
}
