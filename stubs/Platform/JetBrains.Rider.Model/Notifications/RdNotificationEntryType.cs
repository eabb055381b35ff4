// Stand-in for the IDE front end's protocol model of notifications (JetBrains.Rider.Model.Notifications
// .RdNotificationEntryType): how a notification is shown.
namespace JetBrains.Rider.Model.Notifications
{
  public enum RdNotificationEntryType
  {
    INFO,
    WARN,
    ERROR
  }
}
