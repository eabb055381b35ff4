// Stand-in for the IDE's tree browsers (JetBrains.IDE.TreeBrowser.PreviewSupport): whether and where a tree browser
// previews the selected node.
namespace JetBrains.IDE.TreeBrowser
{
  public enum PreviewSupport
  {
    PreviewSupport_None,
    PreviewSupport_Assumed,
    PreviewSupport_Required,
    RightToolPanel
  }
}
