// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.FixNode): a fix of a problem node,
// which gives the nodes it leads to when applied. Plain: it keeps them.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.ReSharper.Refactorings.Common
{
  public class FixNode
  {
    public FixNode(ProblemNode problem, IEnumerable<object> result)
    {
      Problem = problem;
      Result = result.ToList();
    }

    public ProblemNode Problem { get; }
    public IList<object> Result { get; }
  }
}
