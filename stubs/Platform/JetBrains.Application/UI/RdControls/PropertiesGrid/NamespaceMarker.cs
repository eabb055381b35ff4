// Stand-in for the IDE platform's front-end property grids (namespace JetBrains.Application.UI.RdControls.PropertiesGrid): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Application.UI.RdControls.PropertiesGrid
{
  internal static class NamespaceMarker
  {
  }
}
