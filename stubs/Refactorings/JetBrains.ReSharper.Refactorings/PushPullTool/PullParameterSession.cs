// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.PushPullTool.PullParameterSession): a
// session that pulls a parameter through the callers: its problem nodes. Plain: it keeps them.
using System.Collections.Generic;
using JetBrains.ReSharper.Refactorings.Common;

namespace JetBrains.ReSharper.Refactorings.PushPullTool
{
  public class PullParameterSession : PullToolSession
  {
    public PullParameterSession(string name, IEnumerable<ProblemNode> rootItems) : base(name, rootItems)
    {
    }
  }
}
