// Stand-in for the IDE platform's animated icons (JetBrains.Application.UI.Icons.Animation.AnimatedIconId): the id
// of an icon whose frames change over time.
using JetBrains.UI.Icons;

namespace JetBrains.Application.UI.Icons.Animation
{
  public class AnimatedIconId : NamedIconId
  {
    public AnimatedIconId(string name) : base(name) { }
  }
}
