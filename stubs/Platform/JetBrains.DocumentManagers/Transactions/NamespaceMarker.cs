// Stand-in for the IDE platform (namespace JetBrains.DocumentManagers.Transactions): files import this namespace but
// call none of its members, so it holds no stand-in type.
namespace JetBrains.DocumentManagers.Transactions
{
  internal static class NamespaceMarker
  {
  }
}
