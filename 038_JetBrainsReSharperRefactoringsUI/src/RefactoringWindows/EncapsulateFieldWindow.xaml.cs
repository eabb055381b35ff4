/*
 * WPF view for the encapsulate-field view model. It also declares IComponentConnector, and its
 * constructor only loads the XAML through InitializeComponent.
 */
using System.Windows.Markup;
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Refactorings.EncapsulateField.UI;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.WPFView)]
  public partial class EncapsulateFieldWindow:IView<EncapsulateFieldViewModel>, IComponentConnector
  {
    public EncapsulateFieldWindow()
    {
      InitializeComponent();
    }
  }
}
