// Stand-in for the IDE's unit-test framework (the session repository). Plain: the host creates, closes and restores
// sessions through it.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Core;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.UnitTestFramework.Session;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public class UnitTestSessionRepository : IUnitTestSessionRepository
  {
    private readonly Lifetime myLifetime;
    private readonly List<UnitTestSession> mySessions = new List<UnitTestSession>();

    public UnitTestSessionRepository(Lifetime lifetime)
    {
      myLifetime = lifetime;
    }

    public ISignal<IUnitTestSession> SessionCreated { get; } = new Signal<IUnitTestSession>("UnitTestSessionRepository.SessionCreated");
    public ISignal<IUnitTestSession> SessionDestroyed { get; } = new Signal<IUnitTestSession>("UnitTestSessionRepository.SessionDestroyed");
    public ISignal<Unit> SessionsLoaded { get; } = new Signal<Unit>("UnitTestSessionRepository.SessionsLoaded");

    public IEnumerable<IUnitTestSession> Query()
    {
      lock (mySessions) return mySessions.ToArray();
    }

    public UnitTestSession CreateSession(string id, string name)
    {
      var session = new UnitTestSession(myLifetime, id, name);
      lock (mySessions) mySessions.Add(session);
      SessionCreated.Fire(session);
      return session;
    }

    public void CloseSession(UnitTestSession session)
    {
      lock (mySessions) mySessions.Remove(session);
      SessionDestroyed.Fire(session);
      session.Close();
    }
  }
}
