// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.IconModel): an icon as the front end gets it,
// by the name of the back end's icon. Plain: the icon is its name.
namespace JetBrains.Rider.Model
{
  public class IconModel
  {
    public IconModel(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override bool Equals(object obj) => obj is IconModel other && other.Name == Name;
    public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    public override string ToString() => Name;
  }
}
