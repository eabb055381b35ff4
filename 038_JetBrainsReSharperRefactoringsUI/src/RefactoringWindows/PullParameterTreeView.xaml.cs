/*
 * Code-behind for a pull-tool view that shows a session's root problem nodes.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using JetBrains.ReSharper.Refactorings.Common;
using JetBrains.ReSharper.Refactorings.PushPullTool;
using JetBrains.UI.Controls.TreeGrid;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class PullParameterTreeView : IPullView
  {
    public ObservableCollection<ProblemNodePresentation> Usages { get; set; }

    public PullParameterTreeView(PullToolSession session)
    {
      // The collection is built before InitializeComponent, so bindings start with every root item
      // present.
      Usages = new ObservableCollection<ProblemNodePresentation>();
      foreach (var item in session.RootItems)
        Usages.Add(item.Presentation);

      InitializeComponent();

      // Once loaded, focus moves to the first focusable child so the keyboard works immediately.
      Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }
  }
}
