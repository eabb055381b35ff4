// The refactorings UI's namespaces for the tree browser and preview panel, which its files import but which hold
// nothing they use (the browser and panel types they name come from the host's Feature.Services namespaces).
namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.TreeBrowser
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.PreviewPanel
{
  internal static class NamespaceMarker
  {
  }
}
