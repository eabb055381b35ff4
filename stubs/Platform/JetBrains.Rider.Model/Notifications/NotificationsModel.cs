// Stand-in for the IDE front end's protocol model of notifications (JetBrains.Rider.Model.Notifications
// .NotificationsModel): the back end sends notifications for the front end to show. Plain: it keeps those sent.
using System.Collections.Generic;

namespace JetBrains.Rider.Model.Notifications
{
  public class NotificationsModel
  {
    private readonly List<NotificationModel> mySent = new List<NotificationModel>();

    public IReadOnlyList<NotificationModel> Sent
    {
      get { lock (mySent) return mySent.ToArray(); }
    }

    public void Notification(NotificationModel notification)
    {
      lock (mySent) mySent.Add(notification);
    }
  }
}
