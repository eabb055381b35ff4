// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Icon): an icon as the front end names it.
// Plain: it keeps the name.
namespace JetBrains.Rider.Model
{
  public class Icon
  {
    public Icon(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }
}
