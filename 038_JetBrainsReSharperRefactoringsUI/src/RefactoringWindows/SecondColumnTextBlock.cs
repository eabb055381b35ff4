/*
 * A WPF text block for a tree grid's second column that shows the new name of the member in its
 * row. Each data context change hands a rebuild to the action invocator through ExecuteOrQueue,
 * and the rebuild reads the row's MemberInfo.
 */
using System.Windows;
using JetBrains.Application.UI.Controls.TreeGrid;
using JetBrains.ReSharper.Feature.Services.Util;
using JetBrains.ReSharper.Refactorings.Rename.Fixes;
using JetBrains.Util;
using TreeModelNode = JetBrains.Application.UI.TreeModels.TreeModelNode;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  class SecondColumnTextBlock : System.Windows.Controls.TextBlock
  {
    private readonly IActionInvocator myActionInvocator;

    public SecondColumnTextBlock(IActionInvocator actionInvocator)
    {
      myActionInvocator = actionInvocator;

      DataContextChanged += OnDataContextChanged;
      Text = "";
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      myActionInvocator.ExecuteOrQueue(OnRebuild);
    }

    void OnRebuild()
    {
      var node = DataContext as TreeModelNode;
      // If the context is not a tree model node, the text keeps whatever it showed before.
      if (node == null)
        return;

      var data = node.DataValue as MemberInfo;

      // Any other data value clears the text, so a stale name never stays on a reused row.
      Text = data != null ? data.NewName : "";
    }
  }
}
