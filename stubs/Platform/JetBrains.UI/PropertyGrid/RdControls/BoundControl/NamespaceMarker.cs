// Stand-in for the IDE platform's bound property-grid controls (namespace JetBrains.UI.PropertyGrid.RdControls.BoundControl): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.UI.PropertyGrid.RdControls.BoundControl
{
  internal static class NamespaceMarker
  {
  }
}
