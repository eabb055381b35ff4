// Stand-in for the IDE front end's protocol model of notifications (JetBrains.Rider.Model.Notifications
// .NotificationModel): a balloon the front end shows. Plain data.
namespace JetBrains.Rider.Model.Notifications
{
  public class NotificationModel
  {
    public NotificationModel(string title, string body, bool isImportant, RdNotificationEntryType type)
    {
      Title = title;
      Body = body;
      IsImportant = isImportant;
      Type = type;
    }

    public string Title { get; }
    public string Body { get; }
    public bool IsImportant { get; }
    public RdNotificationEntryType Type { get; }

    public override string ToString() => $"{Type} {Title}: {Body}" + (IsImportant ? " (important)" : "");
  }
}
