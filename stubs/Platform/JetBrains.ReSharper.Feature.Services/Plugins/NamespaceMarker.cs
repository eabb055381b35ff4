// Stand-in for the IDE's plug-in services (namespace JetBrains.ReSharper.Feature.Services.Plugins): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.ReSharper.Feature.Services.Plugins
{
  internal static class NamespaceMarker
  {
  }
}
