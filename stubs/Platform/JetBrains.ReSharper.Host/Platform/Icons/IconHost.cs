// Stand-in for the IDE back end's icon host (JetBrains.ReSharper.Host.Platform.Icons.IconHost): the icon host of the
// back end that serves the front end. Plain: as IconHostBase, the model is the icon's name.
using JetBrains.IDE.UI;

namespace JetBrains.ReSharper.Host.Platform.Icons
{
  public class IconHost : IconHostBase
  {
  }
}
