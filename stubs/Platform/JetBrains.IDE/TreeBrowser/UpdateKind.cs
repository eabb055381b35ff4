// Stand-in for the IDE's tree browsers (JetBrains.IDE.TreeBrowser.UpdateKind): what a tree browser must update:
// nothing, the presentation, or the model too (a nested structure update is one of the model).
namespace JetBrains.IDE.TreeBrowser
{
  public enum UpdateKind
  {
    Update_None,
    Update_ViewOnly,
    Update_ViewAndModel,
    NestedStructureUpdate = Update_ViewAndModel
  }
}
