// Stand-in for the IDE platform's icon loader namespace (JetBrains.Application.UI.Icons.CrispLoader), which the
// files import but take nothing from.
namespace JetBrains.Application.UI.Icons.CrispLoader
{
  internal class NamespaceMarker
  {
  }
}
