// Stand-in for the IDE back end's platform (namespaces JetBrains.ReSharper.Host.Platform and .CodeInsights): files
// import them without calling anything from them here.
namespace JetBrains.ReSharper.Host.Platform
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Host.Platform.CodeInsights
{
  internal static class NamespaceMarker
  {
  }
}
