// Stand-in for the maker's lifetime library (JetBrains.Lifetimes nested lifetimes by id, AddBracket). Working: a
// nested lifetime ends with its parent or when terminated.
using System;

namespace JetBrains.Lifetimes
{
  public static class LifetimeNestingEx
  {
    public static LifetimeDefinition CreateSubLifetimeDefinition(this Lifetime lifetime, string id) => lifetime.CreateNested();

    public static Lifetime CreateSubLifetime(this Lifetime lifetime, string id) => lifetime.CreateNested().Lifetime;

    /// <summary>Runs opening now, if the lifetime lives, and closing when it ends.</summary>
    public static void AddBracket(this Lifetime lifetime, Action opening, Action closing) => lifetime.Bracket(opening, closing);
  }
}
