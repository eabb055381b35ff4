/*
 * Code-behind for a members control whose XAML binds to ItemsSource, a bindable dependency
 * property holding RdListViewModelElement items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using JetBrains.Annotations;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public partial class TwoSidedMembersControl
  {
    /// <summary>
    /// Has no change callback, so the control's code never reacts to the value; only bindings in
    /// its template consume it.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
      typeof(IEnumerable<RdListViewModelElement>), typeof(TwoSidedMembersControl), new PropertyMetadata(null));

    public TwoSidedMembersControl()
    {
      InitializeComponent();
    }

    [Bindable(true)]
    public IEnumerable<RdListViewModelElement> ItemsSource
    {
      get => (IEnumerable<RdListViewModelElement>) GetValue(ItemsSourceProperty);

      set => SetValue(ItemsSourceProperty, value);
    }
  }
}
