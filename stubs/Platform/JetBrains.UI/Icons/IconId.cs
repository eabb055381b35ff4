// Stand-in for the IDE platform's icons (JetBrains.UI.Icons.IconId): the identity of an icon, whatever kind of icon
// it is.
namespace JetBrains.UI.Icons
{
  public abstract class IconId
  {
  }
}
