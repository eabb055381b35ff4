// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.PushPullTool.PullToolManagerBase): shows
// the pull tool's sessions; the subclass shows them in the IDE. Plain: it keeps the sessions.
using System.Collections.Generic;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Refactorings.Common;

namespace JetBrains.ReSharper.Refactorings.PushPullTool
{
  public abstract class PullToolManagerBase
  {
    protected readonly Lifetime myLifetime;
    protected readonly IList<PullToolSession> myCurrentSessions = new List<PullToolSession>();

    protected PullToolManagerBase(Lifetime lifetime, IEnumerable<FixFactory> allFactories)
    {
      myLifetime = lifetime;
    }

    public IEnumerable<PullToolSession> CurrentSessions => myCurrentSessions;

    public abstract void Show(PullToolSession session);

    public abstract void TerminateSession();
  }
}
