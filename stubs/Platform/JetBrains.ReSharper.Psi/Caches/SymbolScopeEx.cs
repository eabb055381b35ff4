// Stand-in for the IDE's code model caches (JetBrains.ReSharper.Psi.Caches): a symbol scope of the solution and its
// libraries, and its elements by short name. Plain: the solution's scope holds all the types given to it.
using System.Collections.Generic;
using System.Linq;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Psi.Caches
{
  public static class SymbolScopeEx
  {
    public static ISymbolScope GetSymbolScope(this ISymbolScope symbols, LibrarySymbolScope libraries, bool caseSensitive) => symbols;

    public static IEnumerable<IDeclaredElement> GetElementsByShortName(this ISymbolScope scope, string shortName) =>
      scope.GetAllTypeElements().Where(element => element.ShortName == shortName);
  }
}
