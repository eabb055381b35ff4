// Stand-in for the IDE platform's front-end control styles (namespace JetBrains.Application.UI.RdControls.UIAutomation.Styles): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Application.UI.RdControls.UIAutomation.Styles
{
  internal static class NamespaceMarker
  {
  }
}
