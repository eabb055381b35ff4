/*
 * Hands out one notifications sink per test session. The first request creates the sink, with the
 * session's lifetime, under a lock. The entry is removed when that lifetime ends, so a later
 * request for the session gets a new sink.
 */
namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  using System.Collections.Generic;

  using JetBrains.Application.Threading;
  using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
  using JetBrains.ProjectModel;
  using JetBrains.ReSharper.UnitTestFramework.Session;

  [SolutionComponent]
  internal class UnitTestSessionNotificationSinksRegistry : IUnitTestSessionNotificationSinksRegistry
  {
    private readonly IThreading myThreading;
    private readonly Dictionary<IUnitTestSession, INotificationsSink> mySinks = new Dictionary<IUnitTestSession, INotificationsSink>();

    public UnitTestSessionNotificationSinksRegistry(IThreading threading)
    {
      myThreading = threading;
    }

    public INotificationsSink GetOrCreateNotificationsSink(IUnitTestSession session)
    {
      lock (mySinks)
      {
        if (mySinks.TryGetValue(session, out var sink))
          return sink;
        mySinks[session] = sink = new NotificationsSink(session.Lifetime, myThreading);
        // Removing the entry keeps ended sessions from being held in the map.
        session.Lifetime.OnTermination(() =>
        {
          lock (mySinks) mySinks.Remove(session);
        });
        return sink;
      }
    }
  }
}
