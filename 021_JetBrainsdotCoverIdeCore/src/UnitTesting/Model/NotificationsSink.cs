/*
 * Keeps a reference-counted, deduplicated list of notifications, each a pair of notification type
 * and text, which observers can watch but only this class can edit. Each add raises a per-pair
 * counter. Only the first add puts the pair into the observable list, and only the removal that
 * brings the count back to zero takes it out. Changes go through myThreading.ExecuteOrQueue, and
 * task continuations use the guarded main-thread scheduler. Notifications tied to a lifetime or
 * task remove themselves when it ends; untied errors and warnings stay until
 * ClearErrorsAndWarnings.
 */
namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  using JetBrains.Application.Threading;
  using JetBrains.Common.Util;
  using JetBrains.DataFlow;
  using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
  using JetBrains.Lifetimes;
  using JetBrains.Util;
  using JetBrains.Util.Threading;

  using ReadonlyToken = JetBrains.DataFlow.StandardPreconditions.ReadonlyToken;

  internal class NotificationsSink : INotificationsSink
  {
    private readonly IThreading myThreading;
    /// <summary>
    /// Number of live adds per pair. Adding warning "X" twice gives a count of 2 but a single list
    /// entry, and one removal only drops the count to 1.
    /// </summary>
    private readonly IDictionary<Pair<NotificationType, string>, int> myGroupedNotificationsCounters;
    /// <summary>
    /// Add and Remove on myNotifications need this token once EnsureReadonly is applied, so holders
    /// of Notifications cannot change the list.
    /// </summary>
    private readonly ReadonlyToken myReadonlyToken;
    private readonly ListEvents<Pair<NotificationType, string>> myNotifications;

    public NotificationsSink(Lifetime lifetime, IThreading threading)
    {
      this.myThreading = threading;
      this.myReadonlyToken = new ReadonlyToken("NotificationsSink.ReadonlyToken");
      this.myGroupedNotificationsCounters = new Dictionary<Pair<NotificationType, string>, int>();
      this.myNotifications = new ListEvents<Pair<NotificationType, string>>(lifetime, "NotificationsSink.Notifications").EnsureReadonly(this.myReadonlyToken);
    }

    public IReadonlyListEvents<Pair<NotificationType, string>> Notifications
    {
      get
      {
        return this.myNotifications;
      }
    }

    public void AddOperationNotification(string operationName, Task operationTask)
    {
      this.myThreading.ExecuteOrQueue("NotificationsSink.AddOperationNotification.Task", () =>
      {
        // The check runs inside the queued action, so a task that has finished by the time the
        // action runs never shows a notification.
        if (operationTask.IsCompleted)
          return;
        // A fresh lifetime owned by this notification; ending it, from the continuation below, is
        // what removes the entry.
        LifetimeDefinition operationLifetimeDef = Lifetime.Define(Lifetime.Eternal, (string) null, (Action<LifetimeDefinition>) null);
        // Operations with the same name share one counter, so two overlapping "Build" operations
        // show one "Build..." until both end.
        Pair<NotificationType, string> notification = Pair.Of<NotificationType, string>(NotificationType.Operation, operationName + "...");
        this.AddNotificationInternal(notification);
        operationLifetimeDef.Lifetime.OnTermination(() => this.RemoveNotificationInternal(notification));
        // ContinueWith with no options runs whether the task succeeds, faults or is cancelled, so
        // the notification is removed in every case.
        operationTask.ContinueWith(t => operationLifetimeDef.Terminate(), this.myThreading.Tasks.GuardedMainThreadScheduler);
      });
    }

    public void AddOperationNotification(string operationName, Lifetime operationLifetime)
    {
      this.AddNotificationWithLifetime(Pair.Of<NotificationType, string>(NotificationType.Operation, operationName + "..."), operationLifetime);
    }

    public IDisposable AddOperationNotification(string operationName)
    {
      // The same object is both the lifetime the notification is bound to and the IDisposable
      // returned to the caller.
      TransientLifetime res = new TransientLifetime("AddOperationNotification");
      this.AddOperationNotification(operationName, res);
      return res;
    }

    public void AddErrorNotification(string message)
    {
      // With no lifetime, the error stays until ClearErrorsAndWarnings. Repeating the same message
      // only raises its counter.
      this.myThreading.ExecuteOrQueue("NotificationsSink.AddErrorNotification", () => this.AddNotificationInternal(Pair.Of<NotificationType, string>(NotificationType.Error, message)));
    }

    public void AddErrorNotification(string message, Lifetime lifetime)
    {
      this.AddNotificationWithLifetime(Pair.Of<NotificationType, string>(NotificationType.Error, message), lifetime);
    }

    public void AddWarningNotification(string message)
    {
      this.myThreading.ExecuteOrQueue("NotificationsSink.AddWarningNotification", () => this.AddNotificationInternal(Pair.Of<NotificationType, string>(NotificationType.Warning, message)));
    }

    public void AddWarningNotification(string message, Lifetime lifetime)
    {
      this.AddNotificationWithLifetime(Pair.Of<NotificationType, string>(NotificationType.Warning, message), lifetime);
    }

    private void AddNotificationWithLifetime(Pair<NotificationType, string> notification, Lifetime lifetime)
    {
      // ExecuteIfNotTerminated skips the add if the lifetime ended before the queued action ran,
      // so no notification is left without a pending removal.
      SynchronizedLifetime synchronizedLifetime = new SynchronizedLifetime(lifetime, SynchronizedLifetime.TerminationThreadAffinity.QueueToMainThread);
      this.myThreading.ExecuteOrQueue("NotificationsSink.AddNotification.Lifetime", () => synchronizedLifetime.ExecuteIfNotTerminated(() =>
      {
        this.AddNotificationInternal(notification);
        synchronizedLifetime.Lifetime.OnTermination(() => this.myThreading.ExecuteOrQueue("NotificationsSink.RemoveNotification", () => this.RemoveNotificationInternal(notification)));
      }));
    }

    public void ClearErrorsAndWarnings()
    {
      this.myThreading.ExecuteOrQueue("NotificationsSink.ClearErrorsAndWarnings", () =>
      {
        // The keys are copied with ToList first, because removing from the dictionary while
        // enumerating its Keys would throw. Errors and warnings are dropped whatever their count;
        // Operation entries are kept.
        foreach (Pair<NotificationType, string> notification in this.myGroupedNotificationsCounters.Keys.Where(k => k.First != NotificationType.Operation).ToList())
        {
          this.myGroupedNotificationsCounters.Remove(notification);
          this.myNotifications.Remove(notification, this.myReadonlyToken);
        }
      });
    }

    protected void AddNotificationInternal(Pair<NotificationType, string> notification)
    {
      if (this.myGroupedNotificationsCounters.ContainsKey(notification))
      {
        ++this.myGroupedNotificationsCounters[notification];
        return;
      }
      this.myGroupedNotificationsCounters[notification] = 1;
      this.myNotifications.Add(notification, this.myReadonlyToken);
    }

    protected void RemoveNotificationInternal(Pair<NotificationType, string> notification)
    {
      // Pairs already dropped by ClearErrorsAndWarnings are ignored here, for example an error
      // whose lifetime ends after a clear.
      if (!this.myGroupedNotificationsCounters.ContainsKey(notification))
        return;
      --this.myGroupedNotificationsCounters[notification];
      if (this.myGroupedNotificationsCounters[notification] != 0)
        return;
      this.myGroupedNotificationsCounters.Remove(notification);
      this.myNotifications.Remove(notification, this.myReadonlyToken);
    }
  }
}
