/*
 * WPF control whose two button handlers fire the move-members view model's SelectDependent and
 * SelectPublic signals. Each handler reads the view model from DataContext and does nothing when
 * it is missing or of another type.
 */
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Rider.Model.Refactorings;
using System.Windows;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class DependentMembersControlWpf : UserControl
  {
    public DependentMembersControlWpf()
    {
      InitializeComponent();
    }

    private void OnDependentClick(object sender, RoutedEventArgs e)
    {
      var viewModel = DataContext as RdMoveMembersViewModel;
      if (viewModel == null) 
        return;
      // The signal is fired through ReadLockCookie.GuardedExecute, so its subscribers run under
      // the read lock. OnPublicClick does the same.
      ReadLockCookie.GuardedExecute(()=>viewModel.SelectDependent.Click.Fire());
    }

    private void OnPublicClick(object sender, RoutedEventArgs e)
    {
      var viewModel = DataContext as RdMoveMembersViewModel;
      if (viewModel == null) 
        return;
      ReadLockCookie.GuardedExecute(()=>viewModel.SelectPublic.Click.Fire());

    }
  }
}
