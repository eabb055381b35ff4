// Stand-in for the IDE platform's document transactions (JetBrains.DocumentManagers.Transactions).
namespace JetBrains.DocumentManagers.Transactions
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
