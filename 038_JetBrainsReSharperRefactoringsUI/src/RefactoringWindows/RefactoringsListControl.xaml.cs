/*
 * Shows RdListViewModelElement items in the ParametersList tree grid, optionally as a tree, and
 * lets the user mark each one included or excluded. The ViewModelCollection change callback
 * installs a children provider when the collection has children. The SecondColumnName change
 * callback reattaches a column that the constructor detached from the grid. Space, Return, the
 * toggle command and checkbox clicks all go through Toggle, and selection changes go through
 * OnSelectionChanged unless the collection is checked. Both write Included values inside the shell
 * reentrancy guard under a read lock and raise CheckedChanged, while Return and double-click fire
 * the Navigate signal of the first selected element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Controls.TreeGrid.Revised;
using JetBrains.DataFlow;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.TreeGrid.Revised;
using JetBrains.UI.TreeGrid.Revised;
using JetBrains.Util;
using ShellShell = JetBrains.ReSharper.Resources.Shell.Shell;
namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class RefactoringsListControl : UserControl
  {
    /// <summary>
    /// The change callback reacts only to a non-null collection that has children; a null or flat
    /// collection leaves any earlier children provider as it was.
    /// </summary>
    public static readonly DependencyProperty ViewModelCollectionProperty = DependencyProperty.Register(
      "ViewModelCollection", typeof (RdSelectionCollection), typeof (RefactoringsListControl),
      new FrameworkPropertyMetadata(null, RemoveFirstColumn));

    /// <summary>
    /// The grid's last XAML column, kept detached so it can be added back once a second column name
    /// is set.
    /// </summary>
    private readonly TreeGridColumnDefinition myTreeGridColumnDefinition;
    public static readonly RoutedCommand ToggleCommand = new RoutedCommand("ToggleCommand", typeof(RefactoringsListControl));

    [Bindable(true)]
    public RdSelectionCollection ViewModelCollection
    {
      get { return (RdSelectionCollection)GetValue(ViewModelCollectionProperty); }
      set { SetValue(ViewModelCollectionProperty, value); }
    }

    public static readonly DependencyProperty RightPanelProperty = DependencyProperty.Register( 
      "RightPanel", typeof (UIElement), typeof (RefactoringsListControl), new PropertyMetadata(null));

    [Bindable(true)]
    public UIElement RightPanel
    {
      get { return (UIElement) GetValue(RightPanelProperty); }
      set { SetValue(RightPanelProperty, value); }
    }

    public static readonly DependencyProperty SecondColumnNameProperty = DependencyProperty.Register(
      "SecondColumnName", typeof (String), typeof (RefactoringsListControl), new PropertyMetadata(String.Empty, (d, e) =>
      {
        var list = d as RefactoringsListControl;
        // A null name is ignored, so the column stays detached.
        if (list == null || e.NewValue == null)
          return;
        // The header text is measured in the control's current font so that the reattached column
        // is never narrower than its title; a name rendering 80 units wide gives a minimum width
        // of 80.
        var formattedText = new FormattedText((string)e.NewValue, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
          new Typeface(list.FontFamily, list.FontStyle, list.FontWeight, list.FontStretch), list.FontSize, Brushes.Black);
        list.ParametersList.ShowColumnHeaders = true;
        list.myTreeGridColumnDefinition.MinWidth = new GridLength(formattedText.Width);
        list.AddLastColumn();
      }));

    public bool HasSecondColumn
    {
      // A name made only of whitespace counts as no second column.
      get { return !StringUtil.IsNullOrWhitespace(SecondColumnName); }
    }

    [Bindable(true)]
    public String SecondColumnName
    {
      get { return (String)GetValue(SecondColumnNameProperty); }
      set { SetValue(SecondColumnNameProperty, value); }
    }

    public static readonly DependencyProperty FirstColumnNameProperty = DependencyProperty.Register(
      "FirstColumnName", typeof(String), typeof(RefactoringsListControl), new PropertyMetadata("Member"));

    [Bindable(true)]
    public String FirstColumnName
    {
      get { return (String)GetValue(FirstColumnNameProperty); }
      set { SetValue(FirstColumnNameProperty, value); }
    }

    public RefactoringsListControl()
    {
      // Set before InitializeComponent so the content scrolls physically rather than item by item.
      SetValue(ScrollViewer.CanContentScrollProperty, false);
      InitializeComponent();
      CommandBindings.Add(new CommandBinding(ToggleCommand, OnToggleState));
      var columns = ParametersList.ColumnDefinitions;
      // The definition is taken after InitializeComponent has built the columns, and it only
      // returns through AddLastColumn when SecondColumnName changes to a non-null value.
      myTreeGridColumnDefinition = columns[columns.Count - 1];
      columns.RemoveAt(columns.Count - 1);
      ForceSystemThemeHack.Apply(EternalLifetime.Instance, ShellShell.Instance.GetComponent<IThreading>(), this);
    }

    private void AddLastColumn()
    {
      ParametersList.ColumnDefinitions.Add(myTreeGridColumnDefinition);
    }

    private static void RemoveFirstColumn(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var list = d as RefactoringsListControl;
      if (list != null)
      {
        var selectionCollection = e.NewValue as RdSelectionCollection;
        if (selectionCollection == null) return;
        if (!selectionCollection.HasChildren) return;
        var parametersList = list.ParametersList;
        // The OneTime binding reads each element's Children once when its node is built, so later
        // changes to that property are not picked up.
        list.ParametersList.ChildrenProvider = new BindingChildrenProvider(selectionCollection.ModelElements)
        {
          ChildrenBinding = new Binding("Children") { Mode = BindingMode.OneTime }
        };
        // Only the first column gets expand arrows.
        parametersList.ColumnDefinitions[0].HasExpander = true;
      }
    }

    public event RoutedEventHandler CheckedChanged;

    private void OnToggleState(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
    {
      Toggle(sender, executedRoutedEventArgs);
    }

    private void OnCheckedChanged()
    {
      var changed = CheckedChanged;
      // The event arguments are null, so handlers cannot rely on them.
      if (changed != null) changed(this, null);
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Space:
          Toggle(sender, e);
          break;
        case Key.Return:
          // Return both navigates to the first selected element and flips the inclusion of the
          // whole selection.
          Navigate(sender);
          Toggle(sender, e);
          break;
      }
    }

    private static void Navigate(object sender)
    {
      var treeGridView = sender as TreeGridView;
      if (treeGridView == null) return;

      List<RdListViewModelElement> list = treeGridView.SelectedItems.Cast<RdListViewModelElement>()
        .WhereNotNull().AsList();

      // Only the first non-null selected element is navigated to; an empty selection does nothing.
      var rdListViewModelElement = list.FirstOrDefault();
      if (rdListViewModelElement != null)
        rdListViewModelElement.Navigate.Fire();
    }

    private void OnSelectionChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // While ViewModelCollection.IsChecked is true, selecting rows leaves Included untouched.
      if (ViewModelCollection.IsChecked) 
        return;

      var treeGridView = sender as TreeGridView;
      if (treeGridView == null) return;

      // Both lists are captured now because the guarded action may run later if the reentrancy
      // guard queues it.
      var selectedItems = treeGridView.SelectedItems.Cast<RdListViewModelElement>().WhereNotNull().AsList();
      var allItems = treeGridView.ItemsSource.Cast<RdListViewModelElement>().WhereNotNull().AsList();

      ShellShell.Instance.GetComponent<IShellLocks>().ReentrancyGuard.ExecuteOrQueue("RefactoringsListControl.Included", () =>
      {
        using (ReadLockCookie.Create())
        {
          foreach (var item in allItems)
          {
            // Inclusion mirrors the selection exactly: selected items become included and every
            // other item is excluded.
            item.Included.Value = selectedItems.Contains(item);
          }
        }
        OnCheckedChanged();
      });
    }

    private void Toggle(object sender, EventArgs eventArgs)
    {
      var treeGridView = sender as TreeGridView;
      IList<RdListViewModelElement> treeGridViewModelElements;
      if (treeGridView == null)
      {
        // A checkbox sender stands for the single element in its DataContext.
        var checkBox = sender as CheckBox;
        if (checkBox == null) return;
        treeGridViewModelElements = new List<RdListViewModelElement> { checkBox.DataContext as RdListViewModelElement };
      }
      else
      {
        var elements = treeGridView.SelectedItems.Cast<RdListViewModelElement>().WhereNotNull();
        // An existing list is reused; otherwise the sequence is materialised once so that All and
        // the loop below see the same elements.
        treeGridViewModelElements = elements as IList<RdListViewModelElement> ?? elements.ToList();
      }
      // With three selected elements of which two are included, not all are included, so
      // setEnabled is true and all three become included; if all three were included, all three
      // become excluded.
      var setEnabled = !treeGridViewModelElements.All(elem => elem.Included.Value);
      // Uses the same guard key as OnSelectionChanged, and the captured list and flag make the
      // action independent of any selection change before it runs.
      ShellShell.Instance.GetComponent<IShellLocks>().ReentrancyGuard.ExecuteOrQueue("RefactoringsListControl.Included", () =>
      {
        using (ReadLockCookie.Create())
        {
          foreach (var elem in treeGridViewModelElements)
          {
            elem.Included.Value = setEnabled;
          }
        }
      });

      OnCheckedChanged();
    }

    private void DoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Double-click only navigates and leaves inclusion unchanged, unlike Return.
      Navigate(sender);
    }
  }
}
