/*
 * Code-behind for the property-to-method refactoring view, which only loads its XAML.
 */
using System.Windows.Controls;
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View]
  public partial class PropertyToFunctionWindow : IView<RdPropertyToMethodViewModel>
  {
    public PropertyToFunctionWindow()
    {
      InitializeComponent();
    }
  }
}
