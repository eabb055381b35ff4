// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.IconModel): an icon as the front end gets it,
// by the name of the back end's icon. Plain.
namespace JetBrains.Rider.Model
{
  public class IconModel
  {
    public IconModel(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => "icon:" + Name;
  }
}
