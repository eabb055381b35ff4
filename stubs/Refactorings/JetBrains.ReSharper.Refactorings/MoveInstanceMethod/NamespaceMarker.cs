// Stand-in for the IDE's refactoring engine (namespace JetBrains.ReSharper.Refactorings.MoveInstanceMethod): files
// import this namespace but call none of its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Refactorings.MoveInstanceMethod
{
  internal static class NamespaceMarker
  {
  }
}
