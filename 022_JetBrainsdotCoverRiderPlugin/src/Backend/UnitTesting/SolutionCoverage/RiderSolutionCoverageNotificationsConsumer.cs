/*
 * Turns solution-coverage notifications into Rider UI feedback. Operation notifications become
 * indeterminate, non-cancelable background tasks, each registered under the lifetime that
 * ForEachItem gives its own notification. Every other type is sent as a Rider notification when it
 * is added. The two subscriptions split the collection by type, so each notification is handled by
 * exactly one of them.
 */
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.Rider.Model.Notifications;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Features.BackgroundTasks;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.SolutionCoverage
{
  [SolutionComponent]
  internal class RiderSolutionCoverageNotificationsConsumer
  {
    public RiderSolutionCoverageNotificationsConsumer(
      Lifetime lifetime,
      ISolutionCoverageNotificationsSink solutionCoverageNotificationsSink,
      NotificationsModel rdNotificationsModel,
      RiderBackgroundTaskHost riderBackgroundTaskHost)
    {
      // ForEachItem passes a lifetime per item, and the task is registered under it rather than
      // under the component lifetime, so the task is tied to that single notification.
      solutionCoverageNotificationsSink.Notifications.ForEachItem(lifetime, (notificationLifetime, notification) =>
      {
        // Non-operation notifications are handled by the Advise_Add subscription below.
        if (notification.First != NotificationType.Operation)
          return;

        var task = RiderBackgroundTaskBuilder.Create()
          .WithTitle("Coverage analysis")
          .WithHeader("Unit Tests Coverage / " + notification.Second)
          .AsNonCancelable()
          .AsIndeterminate();
        // AddNewTask takes the notification's lifetime, so the task's lifetime is that
        // notification's.
        riderBackgroundTaskHost.AddNewTask(notificationLifetime, task);
      });

      solutionCoverageNotificationsSink.Notifications.AddRemove.Advise_Add(lifetime, args =>
      {
        var notificationType = args.Value.First;
        if (notificationType == NotificationType.Operation)
          return;

        var notificationMessage = args.Value.Second;
        // Error maps to ERROR and also sets the third constructor argument to true; every other
        // non-operation type becomes INFO with that flag false.
        var notificationEntryType = notificationType == NotificationType.Error
          ? RdNotificationEntryType.ERROR
          : RdNotificationEntryType.INFO;
        var rdNotification = new NotificationModel("Unit Tests Coverage", notificationMessage, notificationType == NotificationType.Error, notificationEntryType);
        rdNotificationsModel.Notification(rdNotification);
      });
    }
  }
}
