// Stand-in for the IDE (JetBrains.ReSharper.Feature.Services.Formatter).
namespace JetBrains.ReSharper.Feature.Services.Formatter
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
