// Stand-in for the IDE platform's main window (JetBrains.Application.UI.StdApplicationUI).
namespace JetBrains.Application.UI.StdApplicationUI
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
