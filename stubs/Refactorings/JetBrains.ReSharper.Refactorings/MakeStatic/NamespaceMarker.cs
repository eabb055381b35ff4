// Stand-in for the IDE's refactoring engine (namespace JetBrains.ReSharper.Refactorings.MakeStatic): files import this
// namespace but call none of its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Refactorings.MakeStatic
{
  internal static class NamespaceMarker
  {
  }
}
