// Stand-in for the IDE platform's localization (namespace JetBrains.Application.I18n): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Application.I18n
{
  internal static class NamespaceMarker
  {
  }
}
