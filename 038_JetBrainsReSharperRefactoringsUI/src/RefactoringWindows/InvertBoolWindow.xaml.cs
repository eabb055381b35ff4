/*
 * WPF code-behind for a user control serving as the view over InvertBoolModel. The constructor
 * only loads its XAML-defined layout.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Refactorings.InvertBool;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Util.Text;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class InvertBoolWindow : UserControl, IView<InvertBoolModel>
  {
    public InvertBoolWindow()
    {
      InitializeComponent();
    }
  }
}
