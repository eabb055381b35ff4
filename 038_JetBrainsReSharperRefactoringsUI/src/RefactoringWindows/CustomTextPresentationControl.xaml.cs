/*
 * User control that rebuilds its grid whenever the bindable TextModel property receives a new text
 * view model. The change callback clears the grid and adds one presentation built from the model's
 * initial text plus any custom-text signals. At most one generated child is present at a time.
 */
using JetBrains.Rider.Model.Refactorings;
using JetBrains.UI.Extensions.AvalonEx;
using System.Windows;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class CustomTextPresentationControl : UserControl
  {
    public static readonly DependencyProperty TextModelProperty = DependencyProperty.Register("TextModel", typeof(RdTextViewModel),
      typeof(CustomTextPresentationControl), new FrameworkPropertyMetadata(null, OnTextSet));
    
    private static void OnTextSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var window = d as CustomTextPresentationControl;
      // Assigning null leaves the previous content in place, because neither the clear nor the
      // rebuild runs.
      if (window != null && e.NewValue != null)
      {
        window.Grid.Children.Clear();
        var model = e.NewValue as RdTextViewModel;
        if (model == null)
          return;
        var rdModel = model as RdTextViewModelWithCustomText;
        // A plain RdTextViewModel gets an empty list, so only its initial text is presented.
        var customText = rdModel != null ? rdModel.CustomText : new System.Collections.Generic.List<RdSignalWithDescriptionViewModel>();
        window.Grid.AddChild(new RefactoringsUIHelper().GetCustomTextPresentationControl(model.InitialText, customText));
      }
    }

    public CustomTextPresentationControl()
    {
      InitializeComponent();
    }
    
    [System.ComponentModel.Bindable(true)]
    public RdTextViewModel TextModel
    {
      set { SetValue(TextModelProperty, value); }
      get { return ((RdTextViewModel) GetValue(TextModelProperty)); }
    }
  }
}
