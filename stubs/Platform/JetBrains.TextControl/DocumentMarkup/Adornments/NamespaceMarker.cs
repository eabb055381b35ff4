// Stand-in for the IDE platform's markup adornments (JetBrains.TextControl.DocumentMarkup.Adornments): files import
// this namespace but call none of its members, so it holds no stand-in type.
namespace JetBrains.TextControl.DocumentMarkup.Adornments
{
  internal static class NamespaceMarker
  {
  }
}
