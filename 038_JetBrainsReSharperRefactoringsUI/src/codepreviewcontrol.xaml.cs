/*
 * Hosts a read-only code preview for a CodePreviewModel. The first time a non-null model is
 * assigned, the property callback creates an in-memory document and a syntax-highlighted text
 * control for the model's file type, keeps the document's text in step with the model's Text, and
 * adds the control to PreviewPanel. The text subscription ends with a dummy window frame's
 * lifetime, and the text control is disposed when the model reports its session finished.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DocumentModel;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.FileTypes;
using JetBrains.ReSharper.Refactorings.Common.DataModels;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.Util;
using JetBrains.DocumentModel.Impl;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  /// <summary>
  /// Interaction logic for CodePreviewControl.xaml
  /// </summary>
  public partial class CodePreviewControl
  {
    public static readonly DependencyProperty CodePreviewModelProperty = DependencyProperty.Register(
      "CodePreviewModel", typeof(CodePreviewModel), typeof(CodePreviewControl), new UIPropertyMetadata(OnFirstPreviewModelChanged));

    public CodePreviewControl()
    {
      InitializeComponent();
    }

    [Bindable(true)]
    public CodePreviewModel CodePreviewModel
    {
      get { return (CodePreviewModel)GetValue(CodePreviewModelProperty); }
      set { SetValue(CodePreviewModelProperty, value); }
    }

    private static void OnFirstPreviewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      
      var previewControl = d as CodePreviewControl;
      if (previewControl == null)
        return;
      object oldValue = e.OldValue;
      var codePreviewModel = e.NewValue as CodePreviewModel;
      if (codePreviewModel == null)
        return;
      // Only the first assignment builds the control; later model replacements are ignored, as is
      // a model with no file type.
      if (oldValue != null)
        return;

      // create the control

      var shell = Shell.Instance;
      var threading = shell.GetComponent<IThreading>();

      var projectFileType = codePreviewModel.ProjectFileType;

      if (projectFileType == null) return;

      // The random suffix gives each preview document its own name; the text starts empty and is
      // filled from changes to the model's Text.
      var document = shell.GetComponent<IInMemoryDocumentFactory>()
                      .CreateSimpleDocumentFromText("", "CodePreviewPanel." + StringUtil.GenerateRandomName());
      var syntaxHighlighting =
        shell.GetComponent<IProjectFileTypeServices>().TryGetService<ISyntaxHighlighting>(projectFileType);

      var frame = WindowFrame.CreateDummyFrame(shell.GetComponent<IShellLocks>());
      var textControlParams = new CreateWinFormsTextControlParams(document, frame, syntaxHighlighting);
      textControlParams.ReadOnly = true;
      textControlParams.DoNotTheme = true;
      // Text updates are queued through the reentrancy guard and applied under a read lock, and
      // disposal is queued through threading as well.
      var textControl = shell.Components.TextControlManager().CreateTextControl<IWinFormTextControl>(textControlParams);

          // bind the text

      codePreviewModel.Text.Change.Advise_HasNew(frame.Lifetime, args => threading.ReentrancyGuard.ExecuteOrQueue("CodePreview.SetText", () =>
            ReadLockCookie.Execute(()=>document.SetText(args.New))));

      codePreviewModel.OnSessionFinished += () => threading.ExecuteOrQueue("TransformParametersWindow.textControl.Dispose",
          () => textControl.Dispose());

      previewControl.PreviewPanel.Children.Add(new EitherControl(textControl.ContentControl));

      // Layout is invalidated so the newly added child gets measured and drawn.
      previewControl.InvalidateVisual();
      previewControl.InvalidateMeasure();
      previewControl.InvalidateArrange();
    }
  }
}
