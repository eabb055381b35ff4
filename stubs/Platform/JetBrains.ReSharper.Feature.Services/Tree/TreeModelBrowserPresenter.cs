// Stand-in for the IDE's tree browsers (JetBrains.ReSharper.Feature.Services.Tree.TreeModelBrowserPresenter): the
// presenter of a tree browser's nodes, by the type of their data values.
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.ReSharper.Feature.Services.Tree
{
  public class TreeModelBrowserPresenter : StructuredPresenter<TreeModelNode, IPresentableItem>
  {
  }
}
