// Stand-in for the IDE's surround templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.SurroundTemplates).
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.SurroundTemplates
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
