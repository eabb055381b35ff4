// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates).
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
