// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.Impl).
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.Impl
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
