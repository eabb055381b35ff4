// Stand-in for the IDE's refactoring engine (namespace JetBrains.ReSharper.Feature.Services.Refactorings.UI): files
// import this namespace but call none of its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Feature.Services.Refactorings.UI
{
  internal static class NamespaceMarker
  {
  }
}
