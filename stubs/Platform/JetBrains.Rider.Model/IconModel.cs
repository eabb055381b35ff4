// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.IconModel, IRiderModelZone): an icon as
// the front end gets it, and the zone of the front end's model. Plain: the icon is its name.
using JetBrains.Application.BuildScript.Application.Zones;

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

  [ZoneDefinition]
  public interface IRiderModelZone : IZone
  {
  }
}
