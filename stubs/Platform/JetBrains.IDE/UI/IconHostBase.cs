// Stand-in for the IDE's front-end icon host (JetBrains.IDE.UI.IconHostBase): turns the back end's icon ids into the
// front end's icon models. Plain: an icon model carries the icon's name.
using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Rider.Model;
using JetBrains.UI.Icons;

namespace JetBrains.IDE.UI
{
  public class IconHostBase
  {
    /// <summary>Null for no icon.</summary>
    public IconModel Transform(IconId iconId)
    {
      if (iconId == null)
        return null;
      return new IconModel(iconId is CompiledIconCsId compiled ? compiled.Type.Name : iconId.ToString());
    }
  }
}
