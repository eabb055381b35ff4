/*
 * View for an RdSelectionCollection model that renders a DockPanel containing a
 * RefactoringsListControl whose ViewModelCollection is the given collection.
 */
using System.Windows.Controls;
using JetBrains.Application.UI.Automation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.UI.Extensions;
using JetBrains.UI.SrcView.Automation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  [View(ViewKind.InternalModel)]
  public class RefactoringListConltrolView : ViewControl<RdSelectionCollection> 
  {
    protected override System.Windows.UIElement OnRenderView(Lifetime lifetime, RdSelectionCollection selectionCollection)
    {
      // The local named stackPanel holds a DockPanel, whose last child fills it by default.
      var stackPanel = new DockPanel();
      var refactoringListControl = new RefactoringsListControl() {ViewModelCollection = selectionCollection};

      stackPanel.AddChild(refactoringListControl);

      return stackPanel;
    }
  }
}
