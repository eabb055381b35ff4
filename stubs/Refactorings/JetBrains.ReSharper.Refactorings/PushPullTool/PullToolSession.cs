// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.PushPullTool.PullToolSession): a session
// of the pull tool: its name and the problem nodes it shows. Plain: it keeps them.
using System.Collections.Generic;
using System.Linq;
using JetBrains.ReSharper.Refactorings.Common;

namespace JetBrains.ReSharper.Refactorings.PushPullTool
{
  public class PullToolSession
  {
    public PullToolSession(string name, IEnumerable<ProblemNode> rootItems)
    {
      Name = name;
      RootItems = rootItems.ToList();
    }

    public string Name { get; }
    public IList<ProblemNode> RootItems { get; }
  }
}
