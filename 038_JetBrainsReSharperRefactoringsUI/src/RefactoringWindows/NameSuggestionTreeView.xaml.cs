/*
 * User control that shows a tree of pending name changes. Assigning NameChanges makes its Changes
 * list the tree's root items, and each node's own Changes property supplies that node's children.
 * Refresh and RefreshContentsSync both reload that model, and the latter also reports whether
 * every top-level change is valid. Clicking a button whose Tag holds a declared element navigates
 * to that element, and pressing Space toggles the selected entries.
 */
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.Navigation;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.PostRename.PostRenameModel;
using JetBrains.ReSharper.Refactorings.RenameModel;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.TreeGrid;
using JetBrains.UI.TreeGrid;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JetBrains.IDE;
using JetBrains.Util.Threading.Tasks;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class NameSuggestionTreeView : UserControl
  {
    private NameChanges myNameChanges;

    public NameSuggestionTreeView()
    {
      InitializeComponent();
    }

    public NameSuggestionTreeView(Lifetime lifetime) : this()
    {
      ForceSystemThemeHack.Apply(lifetime, Shell.Instance.GetComponent<IThreading>(), this);
    }

    public NameChanges NameChanges
    {
      get
      {
        return myNameChanges;
      }
      set
      {
        myNameChanges = value;
        // Children of every node are read through a binding to that node's own Changes property,
        // so this provider must be in place before the items are supplied.
        myTreeGridView.ChildrenProvider = new BindingChildrenProvider
                                            {
                                              ChildrenBinding = new Binding("Changes")
                                            };

        myTreeGridView.ItemsSource = myNameChanges.Changes;
      }
    }

    /// <summary>
    /// Both refresh methods dereference NameChanges, so the property must be set first. The result
    /// is true only when every top-level change is valid, and true for an empty list.
    /// </summary>
    public bool RefreshContentsSync()
    {
      NameChanges.Reload();
      return NameChanges.Changes.All(nameChange => nameChange.IsValid);
    }

    public void Refresh()
    {
      NameChanges.Reload();
    }

    void Navigate(object sender, RoutedEventArgs e)
    {
      var button = sender as Button;
      if (button == null)
        return;
      
      var argument = button.Tag;
      var element = argument as IDeclaredElement;
      if (element == null)
        return; 

      // Navigation runs through the reentrancy guard, either at once or queued, under a read lock
      // and a universal compilation context when none is set. An element that is no longer valid
      // is skipped.
      Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("OpenLink", () =>
        {
          using (ReadLockCookie.Create())
          using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
          {
            if (element.IsValid())
              element.Navigate(
                true, null, null, TabOptions.ReplaceCurrent);

            e.Handled = true;
          }
        });
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Space)
        return;

      var view = sender as TreeGridView;
      if (view == null)
        return;

      var items = view.SelectedItems;
      // Each selected ElementChange flips Included and each NameChange flips IsEnabled. An item of
      // any other type stops the loop, which leaves the remaining selected items unchanged.
      foreach (var item in items)
      {
        var elementChange = item as ElementChange;
        if (elementChange == null)
        {
          var nameChange = item as NameChange;
          if (nameChange == null)
            return;
          nameChange.IsEnabled = !nameChange.IsEnabled;
        }
        else
          elementChange.Included = !elementChange.Included;
      }
    }
  }
}
