// Stand-in for the IDE's icon host (JetBrains.IDE.UI.IconHostBase): turns an icon of the back end into the icon
// model the front end shows. Plain: the model is the icon's name.
using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Rider.Model;
using JetBrains.UI.Icons;

namespace JetBrains.IDE.UI
{
  public class IconHostBase
  {
    public IconModel Transform(IconId icon) =>
      new IconModel(icon is CompiledIconCsId compiled ? compiled.SimpleName.ToString() : icon?.ToString());
  }
}
