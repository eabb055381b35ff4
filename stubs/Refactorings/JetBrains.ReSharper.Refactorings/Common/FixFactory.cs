// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.FixFactory): makes the fixes of a
// problem node. Plain: a subclass makes them.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Refactorings.Common
{
  public abstract class FixFactory
  {
    public abstract IEnumerable<FixNode> CreateFixes(ProblemNode problem);
  }
}
