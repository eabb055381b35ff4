/*
 * WPF view registered for the constructor-to-factory view model. All layout and bindings come from
 * the XAML that InitializeComponent loads.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.UI;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.WPFView)]
  public partial class ConstructorToFactoryMethodWindow : IView<RdConstructorToFactoryViewModel>
  {
    public ConstructorToFactoryMethodWindow()
    {
      InitializeComponent();
    }
  }
}
