/*
 * Gathers notifications from every unit test session into one solution-wide sink and prefixes each
 * one with its session's name. For each new session it follows that session's notifications for
 * the session's lifetime. It adds a prefixed copy when a notification appears and removes that
 * copy when the notification's lifetime ends.
 */
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  [SolutionComponent]
  internal class SolutionCoverageNotificationsSink : NotificationsSink, ISolutionCoverageNotificationsSink
  {
    public SolutionCoverageNotificationsSink(
      Lifetime lifetime,
      [NotNull] IUnitTestSessionNotificationSinksRegistry unitTestSessionNotificationSinksRegistry,
      [NotNull] IUnitTestSessionRepository unitTestSessionRepository,
      [NotNull] IThreading threading)
        : base(lifetime, threading)
    {
      unitTestSessionRepository.SessionCreated.Advise(
        lifetime,
        session =>
        {
          var notificationsSink = unitTestSessionNotificationSinksRegistry.GetOrCreateNotificationsSink(session);
          notificationsSink.Notifications.ForEachItem(
            session.Lifetime,
            (notificationLifetime, notification) =>
            {
              // Kept in a local so that the removal action gets the same pair that was added. For
              // example, text "Build failed" in session "All tests" becomes "All tests: Build
              // failed".
              var notificationWithPrefix = Pair.Of(notification.First, session.Name.Value + ": " + notification.Second);
              AddNotificationInternal(notificationWithPrefix);
              notificationLifetime.AddAction(() => RemoveNotificationInternal(notificationWithPrefix));
            });
        });
    }
  }
}
