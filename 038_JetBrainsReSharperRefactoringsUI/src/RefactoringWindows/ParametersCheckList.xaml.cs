/*
 * Code-behind for a WPF check list of extract-method parameters, driven by three routed commands
 * bound in the constructor. The move commands are enabled from the selected
 * ExtractMethodParameterModel's Index and the ParametersCollection in DataContext. Space flips
 * Include on the selected rows, and every toggle or reorder raises CheckedChanged so a host can
 * react. Releasing a key inside a text box pushes the grid's ItemsSource binding back to its
 * source and shows any validation error on that text box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Automation;
using JetBrains.DataFlow;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.Shell;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.UI.Controls.TreeGrid;
using JetBrains.Util;
using Binding = System.Windows.Data.Binding;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View]
  public partial class ParametersCheckList : IView<ParametersCollection>
  {
    public static readonly RoutedCommand ToggleCommand = new RoutedCommand("ToggleCommand", typeof (ParametersCheckList));
    public static RoutedCommand ExecuteUp = new RoutedCommand("ExecuteUp", typeof (ParametersCheckList));
    public static RoutedCommand ExecuteDown = new RoutedCommand("ExecuteDown", typeof (ParametersCheckList));

    public ParametersCheckList()
    {
      InitializeComponent();

      // The bindings must be added after InitializeComponent so that elements created from XAML
      // can route these commands to this control.
      CommandBindings.Add(new CommandBinding(ToggleCommand, OnToggleState));
      CommandBindings.Add(new CommandBinding(ExecuteUp, MoveElementUp, CanExecuteUp));
      CommandBindings.Add(new CommandBinding(ExecuteDown, MoveElementDown, CanExecuteDown));

      ForceSystemThemeHack.Apply(EternalLifetime.Instance, Shell.Instance.GetComponent<IThreading>(), this);
    }

    public Binding CheckedStateBinding { get; set; }

    /// <summary>
    /// With no selected parameter, CanExecute stays at its default false. Otherwise up is allowed
    /// only below the top row, so index 0 disables it.
    /// </summary>
    private void CanExecuteUp(object sender, CanExecuteRoutedEventArgs e)
    {
      var selectedItem = ParametersList.SelectedItem as ExtractMethodParameterModel;
      if (selectedItem == null) return;
      e.CanExecute = selectedItem.Index.Value > 0;
    }

    private void CanExecuteDown(object sender, CanExecuteRoutedEventArgs e)
    {
      var selectedItem = ParametersList.SelectedItem as ExtractMethodParameterModel;
      if (selectedItem == null) return;
      var parametersCollection = DataContext as ParametersCollection;
      // Down is allowed only for indexes 0 to Count - 2. For example, with 3 parameters, index 1
      // enables it and index 2 disables it.
      if (parametersCollection != null) e.CanExecute = selectedItem.Index.Value >= 0 && selectedItem.Index.Value < parametersCollection.Parameters.Value.Elements.Count - 1;
    }

    /// <summary>
    /// Always raised with null event arguments, after a toggle or a reorder.
    /// </summary>
    public event RoutedEventHandler CheckedChanged;

    private void ToggleCheckedState()
    {
      OnCheckedChanged();
    }

    private void OnToggleState(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
    {
      executedRoutedEventArgs.Handled = true;
      ToggleCheckedState();
    }

    private void OnCheckedChanged()
    {
      if (CheckedChanged != null)
        CheckedChanged(this, null);
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      var grid = sender as TreeGridView;
      if (grid == null) return;

      if (e.Key != Key.Space) return;

      // Every selected row is flipped on its own, so a mixed selection stays mixed. CheckedChanged
      // is then raised once for the whole batch.
      foreach (var item in grid.SelectedItems.Cast<ExtractMethodParameterModel>().WhereNotNull())
        item.Include.Value = !item.Include.Value;
      ToggleCheckedState();
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      var list = e.Source as ParametersCheckList;
      if (list == null) return;
      var item = e.OriginalSource as TextBox;
      if (item == null) return;

      var treeGridView = list.ParametersList;

      // Runs on every key release from a TextBox inside this control. It commits the edited items
      // at once instead of waiting for focus to move.
      var bindingExpression = treeGridView.GetBindingExpression(TreeGridView.ItemsSourceProperty);
      bindingExpression.UpdateSource();
      var textBoxBindingExpressionBase = BindingOperations.GetBindingExpressionBase(item, TextBox.TextProperty);

      if (bindingExpression.ValidationError != null)
      {
        // The grid binding holds the error, so it is copied onto the text box's Text binding to
        // show the error where the user typed.
        Validation.MarkInvalid(textBoxBindingExpressionBase, bindingExpression.ValidationError);
      }
    }

    private void MoveElementUp(object sender, RoutedEventArgs e)
    {
      ChangeIndex(true);
    }

    private void MoveElementDown(object sender, RoutedEventArgs e)
    {
      ChangeIndex(false);
    }

    /// <summary>
    /// The index is read before the move signal fires, then stepped locally to find where the item
    /// ends up.
    /// </summary>
    private void ChangeIndex(bool up)
    {
      var grid = ParametersList;
      if (grid == null) return;
      var item = ParametersList.SelectedItem as ExtractMethodParameterModel;
      if (item == null) return;
      var index = item.Index.Value;
      if (up)
      {
        item.MoveUp.Fire();
        --index;
      }
      else
      {
        item.MoveDown.Fire();
        ++index;
      }

      var parametersCollection = DataContext as ParametersCollection;
      if (parametersCollection == null) return;
      // Reselects the element now at the moved position so selection follows the item. For
      // example, moving index 2 up selects Elements[1].
      var selectedItem = parametersCollection.Parameters.Value.Elements[index];
      grid.SelectedItem = selectedItem;
      grid.FocusedItem = selectedItem;
      // Focus goes back to the grid so that repeated up/down commands keep acting on the same
      // item.
      grid.Focus();
      ToggleCheckedState();
    }
  }
}
