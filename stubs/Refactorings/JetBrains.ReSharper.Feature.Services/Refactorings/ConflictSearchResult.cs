// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Feature.Services.Refactorings.ConflictSearchResult):
// the conflicts a refactoring found. Plain: it keeps them.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public class ConflictSearchResult
  {
    public ConflictSearchResult(IEnumerable<IConflict> conflicts)
    {
      Conflicts = conflicts.ToList();
    }

    public IList<IConflict> Conflicts { get; }
  }
}
