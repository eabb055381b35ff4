// Stand-in for the IDE platform's actions (JetBrains.Application.UI.ActionSystem.ActionsRevised.Handlers).
namespace JetBrains.Application.UI.ActionSystem.ActionsRevised.Handlers
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
