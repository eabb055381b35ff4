// Stand-in for the IDE's menu namespace (JetBrains.ReSharper.Feature.Services.Menu): files import it but call none of
// its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Feature.Services.Menu
{
  internal static class NamespaceMarker
  {
  }
}
