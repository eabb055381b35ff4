// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.ActionDescriptionModel): an action as the
// front end shows it in a menu. Plain.
namespace JetBrains.Rider.Model
{
  public class ActionDescriptionModel
  {
    public ActionDescriptionModel(string id, string text, string description, IconModel icon, string defaultShortcutText)
    {
      Id = id;
      Text = text;
      Description = description;
      Icon = icon;
      DefaultShortcutText = defaultShortcutText;
    }

    public string Id { get; }
    public string Text { get; }
    public string Description { get; }
    public IconModel Icon { get; }
    public string DefaultShortcutText { get; }

    public override string ToString() => Id + " \"" + Text + "\"" + (DefaultShortcutText != null ? " " + DefaultShortcutText : "");
  }
}
