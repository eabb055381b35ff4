// Stand-in for the IDE's refactoring engine (namespace JetBrains.ReSharper.Refactorings.RenameModel): files import this
// namespace but call none of its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Refactorings.RenameModel
{
  internal static class NamespaceMarker
  {
  }
}
