/*
 * Parentless import scope over a given sequence of imports; the sequence is enumerated once, on
 * the first read of Imports, and that array is returned from then on.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Debugger.Common.ManagedSymbols.UnmangedSymbols
{
  public class SimpleManagedImportScope : IManagedImportScope
  {
    private readonly IEnumerable<IManagedImport> myImports;
    private IReadOnlyList<IManagedImport> myCachedImports;

    public SimpleManagedImportScope([NotNull] IEnumerable<IManagedImport> imports)
    {
      myImports = imports;
    }

    public IManagedImportScope Parent => null;

    public IReadOnlyList<IManagedImport> Imports => myCachedImports ?? (myCachedImports = myImports.ToArray()); 
  }
}
