// Stand-in for the maker's lifetime library (JetBrains.Lifetimes): marks a lifetime that must end (the library reports
// one that never does). Plain: the lifetime as it is.
namespace JetBrains.Lifetimes
{
  public static class LifetimeAssertEx
  {
    public static Lifetime AssertEverTerminated(this Lifetime lifetime, string name) => lifetime;
  }
}
