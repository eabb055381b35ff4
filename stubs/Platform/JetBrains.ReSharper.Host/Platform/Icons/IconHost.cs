// Stand-in for the IDE back end's icon host (JetBrains.ReSharper.Host.Platform.Icons.IconHost). Plain (see
// IconHostBase).
using JetBrains.IDE.UI;

namespace JetBrains.ReSharper.Host.Platform.Icons
{
  public class IconHost : IconHostBase
  {
  }
}
