// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.FixNode): a fix of a problem node,
// which gives the nodes it leads to when applied. Plain: it keeps them.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.ReSharper.Refactorings.Common
{
  public class FixNode
  {
    public FixNode(IEnumerable<object> result)
    {
      Result = result.ToList();
    }

    public IList<object> Result { get; }
  }
}
