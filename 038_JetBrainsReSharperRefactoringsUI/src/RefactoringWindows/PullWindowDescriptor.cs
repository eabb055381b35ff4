/*
 * Registers a document-type tool window with the refactor icon and the title "Refactoring - Change
 * signature". It docks as a document, keeps its visibility per solution, and does not stay open
 * after its last tab closes.
 */
using JetBrains.Application;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.ReSharper.Refactorings.Resources;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
    [ToolWindowDescriptor(ProductNeutralId = "ContinuosRefactoringWindow", Icon = (typeof(RefactoringsThemedIcons.RefactorThis)),
        Type = ToolWindowType.Document,
        Text = "Refactoring - Change signature",
        InitialDocking = ToolWindowInitialDocking.Document,
        MultiInstanceStayAfterClosingLastTab = false,
        VisibilityPersistenceScope = ToolWindowVisibilityPersistenceScope.WithinSolution)]
  public class PullWindowDescriptor : ToolWindowDescriptor
  {
      public PullWindowDescriptor(IApplicationHost host)
          : base(host)
      {
      }
  }

}
