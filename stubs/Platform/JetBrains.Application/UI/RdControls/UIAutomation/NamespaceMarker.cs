// Stand-in for the IDE platform's front-end controls (namespace JetBrains.Application.UI.RdControls.UIAutomation): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Application.UI.RdControls.UIAutomation
{
  internal static class NamespaceMarker
  {
  }
}
