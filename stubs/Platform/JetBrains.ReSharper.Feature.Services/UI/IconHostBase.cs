// Stand-in for the IDE's icons (JetBrains.ReSharper.Feature.Services.UI.IconHostBase): the front-end icon host of
// JetBrains.IDE.UI under the name part 038 imports; it also turns the front end's icon names back into the IDE's icons.
// Plain: an icon named by the front end is a named icon id.
using JetBrains.Rider.Model;
using JetBrains.UI.Icons;

namespace JetBrains.ReSharper.Feature.Services.UI
{
  public class IconHostBase : JetBrains.IDE.UI.IconHostBase
  {
    public IconId UnTransform(Icon icon) => icon == null ? null : new NamedIconId(icon.Name);
  }
}
