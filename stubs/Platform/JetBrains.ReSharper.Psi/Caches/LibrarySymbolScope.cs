// Stand-in for the IDE's code model caches (JetBrains.ReSharper.Psi.Caches.LibrarySymbolScope): which libraries a
// symbol scope covers.
namespace JetBrains.ReSharper.Psi.Caches
{
  public enum LibrarySymbolScope
  {
    NONE,
    REFERENCED,
    FULL
  }
}
