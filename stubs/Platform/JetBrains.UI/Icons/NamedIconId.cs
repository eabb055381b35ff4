// Stand-in for the IDE platform's icons (JetBrains.UI.Icons): an icon id known by its name, and the id of an icon
// that animates.
namespace JetBrains.UI.Icons
{
  public class NamedIconId : IconId
  {
    public NamedIconId(string name) { Name = name; }
    public string Name { get; }
    public override bool Equals(object obj) => obj is NamedIconId other && other.Name == Name;
    public override int GetHashCode() => Name.GetHashCode();
    public override string ToString() => Name;
  }
}
