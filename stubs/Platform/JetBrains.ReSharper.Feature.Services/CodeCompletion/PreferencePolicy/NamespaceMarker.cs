// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.CodeCompletion.PreferencePolicy).
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.PreferencePolicy
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
