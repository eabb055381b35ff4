/*
 * A user control that takes a TransformParametersViewModel and sets it as the data context its
 * XAML bindings read from.
 */
namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows {
    using System.Windows.Controls;
    using JetBrains.ReSharper.Refactorings.TransformParameters;

    public partial class ExistingClassTuningWindow : UserControl {
        public ExistingClassTuningWindow(TransformParametersViewModel model) {
            DataContext = model;
            InitializeComponent();
        }
    }
}
