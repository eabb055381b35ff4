// Stand-in for the maker's data-flow library (JetBrains.DataFlow.LifetimeDefinitionEx, the definitions' free-threaded
// helpers; EternalLifetime is in Lifetimes.cs).
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class LifetimeDefinitionEx
  {
    /// <summary>The definition itself: it is terminated by its owner or with its parent.</summary>
    public static LifetimeDefinition EnsureEverTerminated_FreeThreaded(this LifetimeDefinition definition, string name)
    {
      definition.Id = definition.Id ?? name;
      return definition;
    }
  }
}
