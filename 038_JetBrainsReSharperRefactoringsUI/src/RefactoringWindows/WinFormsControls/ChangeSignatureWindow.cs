/*
 * Provides the editing page for the change-signature refactoring: method name, return type,
 * parameter list and whether calls are modified or delegated through an overload. Every edit is
 * written straight into the view model's Model, and then UpdateUI refreshes the page from it.
 * UpdateUI recomputes which buttons are enabled and the signature preview, can rebuild the
 * parameter list, and re-runs the form validators. The validator registered in the constructor
 * asks the same Model, through ValidateModel and GetModelErrorMessage, whether the refactoring can
 * proceed. The parameter list control shares the Model and reports focus changes back, so button
 * states follow the selected parameter.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.Validation;
using JetBrains.DataFlow;
using JetBrains.DocumentModel;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.ChangeSignature;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.UI.PopupLayout;
using JetBrains.UI.RichText;
using JetBrains.UI.Validation;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  public class ChangeSignatureWindow : SafePanel, IChangeSignaturePage
  {
    readonly TableLayoutPanel myButtonsPanel;
    readonly TableLayoutPanel myOptionsPanel;
    readonly ParametersListControl myParametersListControl;
    readonly Panel myParametersPanel;
    readonly TableLayoutPanel myUpperPanel;
    private Label myNameLabel;
    private Label myReturnLabel;
    private Label mySignaturePreviewLabel;
    private Label myCallsLabel;
    private Button myAddButton;
    private RadioButton myCreateProxyRadio;
    private Panel myGridPanel;
    private Button myMoveDownButton;
    private Button myMoveUpButton;
    private TextBox myNameTextBox;
    private GroupBox myParametersGroupBox;
    private Button myRemoveButton;
    private CompletionPickerEdit myReturnTypeTextBox;
    private TextBox mySignaturePreviewTextBox;
    private RadioButton myUpdateReferencesRadio;
    private IDocument myDocument;
    private IWinFormTextControl myTextControl;
    private TableLayoutPanel myPreviewPanel;

    private readonly ChangeSignatureViewModel myChangeSignatureViewModel;
    public ChangeSignatureViewModel ChangeSignatureViewModel => this.myChangeSignatureViewModel;

    /// <summary>
    /// The readonly panels must be created here, before InitializeComponent, because it configures
    /// and fills them. Setting the proxy radio and the name text box after InitializeComponent
    /// fires their handlers, which write the same values back and call UpdateUI. The return type is
    /// set before the change subscription is made, so only later edits reach
    /// OnReturnTypeNameChanged.
    /// </summary>
    public ChangeSignatureWindow(ChangeSignatureViewModel changeSignatureViewModel)
    {
      myChangeSignatureViewModel = changeSignatureViewModel;
      myUpperPanel = new TableLayoutPanel();
      myOptionsPanel = new TableLayoutPanel();
      myButtonsPanel = new TableLayoutPanel();
      myParametersPanel = new Panel();
      myPreviewPanel = new TableLayoutPanel();
      myParametersListControl = new ParametersListControl(changeSignatureViewModel.Model, this) {Dock = DockStyle.Fill};
      myParametersListControl.FocusedNodeChanged += MyParametersListControl_OnFocusedNodeChanged;
      InitializeComponent();
      myGridPanel.Controls.Add(myParametersListControl);
      myPreviewPanel.Controls.Add(mySignaturePreviewTextBox);
      myUpdateReferencesRadio.Checked = !changeSignatureViewModel.Model.CreateProxy;
      myCreateProxyRadio.Checked = changeSignatureViewModel.Model.CreateProxy;
      myReturnTypeTextBox.Text.Value = changeSignatureViewModel.Model.ReturnTypeName;
      myReturnTypeTextBox.Text.Change.Advise(this.DefineWinFormsLifetime(), OnReturnTypeNameChanged);
      myNameTextBox.Text = changeSignatureViewModel.Model.Name;
      // Validation runs through ValidateModel for pass or fail and GetModelErrorMessage for the
      // text, both with error severity.
      Shell.Instance.GetComponent<FormValidators>().GetOrCreate(this).Validators.Add(new ExplicitlyManagedValidator(this, ValidatorSeverity.Error,
        GetModelErrorMessage, ValidateModel, Shell.Instance.GetComponent<IShellLocks>(), Shell.Instance.GetComponent<IWindowsHookManager>(), Environment));
    }

    /// <summary>
    /// Returns -1 when no parameter is focused. The Model's CanMoveUp, CanMoveDown and Removable
    /// receive that -1 as well.
    /// </summary>
    private int GetCurrentNodeIndex()
    {
      return myParametersListControl.FocusedNode == null ? -1 : myParametersListControl.GetNodeIndex(myParametersListControl.FocusedNode);
    }
    
    /// <summary>
    /// An invalid model yields an empty message, while ValidateModel still reports failure. A null
    /// from GetErrors is also turned into an empty message.
    /// </summary>
    private RichText GetModelErrorMessage()
    {
      var psiFiles = ChangeSignatureViewModel.Workflow.Solution.GetPsiServices().Files;
      psiFiles.AssertAllDocumentAreCommitted();

      if (!ChangeSignatureViewModel.Model.IsValid)
      {
        return string.Empty;
      }
      var text = ChangeSignatureViewModel.Model.GetErrors();
      return text ?? string.Empty;
    }

    /// <summary>
    /// The group box's minimum height is eight button heights, 8 × 25 = 200. It is docked Fill and
    /// added before the Bottom and Top panels, so it takes the space those two leave. Move Up sits
    /// in row 2 above Move Down in row 3, even though it is added after it. Layout stays suspended
    /// until every control is configured.
    /// </summary>
    private void InitializeComponent()
    {
      myNameLabel = new Label { TextAlign = ContentAlignment.MiddleLeft };
      myNameTextBox = new TextBox();
      myReturnLabel = new Label { TextAlign = ContentAlignment.MiddleLeft };
            myReturnTypeTextBox = new CompletionPickerEdit(new CompletionPickerEditComponents(ChangeSignatureViewModel.Workflow.Environment, ChangeSignatureViewModel.Workflow.GetComponent<ITooltipManager>(), Shell.Instance.GetComponent<IWindowsHookManager>(), Shell.Instance.GetComponent<MainWindowPopupWindowContext>(), Shell.Instance.GetComponent<PopupWindowManager>()), ChangeSignatureViewModel.Workflow.Solution);
      myParametersGroupBox = new GroupBox();
      myGridPanel = new Panel();
      var buttonSize = new Size(75, 25);
      myAddButton = new Button { MinimumSize = buttonSize };
      myRemoveButton = new Button { MinimumSize = buttonSize };
      myMoveDownButton = new Button { MinimumSize = buttonSize };
      myMoveUpButton = new Button { MinimumSize = buttonSize };
      myParametersGroupBox.MinimumSize = new Size(200, (buttonSize.Height * 8));
      mySignaturePreviewLabel = new Label { TextAlign = ContentAlignment.MiddleLeft };
      mySignaturePreviewTextBox = new TextBox();
      myUpdateReferencesRadio = new RadioButton();
      myCreateProxyRadio = new RadioButton();
      myCallsLabel = new Label { TextAlign = ContentAlignment.MiddleLeft };

      myUpperPanel.SuspendLayout();
      myOptionsPanel.SuspendLayout();
      myParametersGroupBox.SuspendLayout();
      myButtonsPanel.SuspendLayout();
      myParametersPanel.SuspendLayout();
      SuspendLayout();

      // myNameLabel
      myNameLabel.Name = "myNameLabel";
      myNameLabel.TabIndex = 1;
      myNameLabel.Text = @"Na&me:";
      myNameLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      // myNameTextBox
      myNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      myNameTextBox.Name = "myNameTextBox";
      myNameTextBox.TabIndex = 2;
      myNameTextBox.TextChanged += myNameTextBox_TextChanged;
      myNameTextBox.AutoSize = true;
      myNameTextBox.Dock = DockStyle.Fill;
      var editorMargin = new Padding(6, 0, 0, 3);
      myNameTextBox.Margin = editorMargin;
      // myReturnLabel
      myReturnLabel.Name = "myReturnLabel";
      myReturnLabel.TabIndex = 3;
      myReturnLabel.Text = @"Return &type:";
      myReturnLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      // myReturnTypeTextBox
      myReturnTypeTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      myReturnTypeTextBox.Name = "myReturnTypeTextBox";
      myReturnTypeTextBox.TabIndex = 4;
      myReturnTypeTextBox.Settings.Value = TypeChooser.CreateSettings(this.DefineWinFormsLifetime(), ChangeSignatureViewModel.Workflow.Solution, LibrariesFlag.SolutionAndLibraries,
            ChangeSignatureViewModel.Workflow.LanguageType, Shell.Instance.GetComponent<IShellLocks>(), Shell.Instance.GetComponent<IMainWindowPopupWindowContext>());
      myReturnTypeTextBox.AutoSize = true;
      var buttonHorizontalPadding = 30;
      myReturnTypeTextBox.Dock = DockStyle.Fill;
      myReturnTypeTextBox.Margin = editorMargin;
      // myParametersGroupBox
      myParametersPanel.Controls.Add(myGridPanel);
      myParametersPanel.Controls.Add(myButtonsPanel);
      myParametersPanel.TabIndex = 6;
      myParametersPanel.AutoSize = true;
      myParametersPanel.Dock = DockStyle.Fill;
      myParametersGroupBox.Controls.Add(myParametersPanel);
      myParametersGroupBox.Name = "myParametersGroupBox";
      myParametersGroupBox.TabIndex = 5;
      myParametersGroupBox.TabStop = false;
      myParametersGroupBox.Text = "Parameters";
      myParametersGroupBox.AutoSize = true;
      myParametersGroupBox.Dock = DockStyle.Fill;
      myParametersGroupBox.Padding = new Padding(10);
      // myGridPanel
      myGridPanel.Name = "myGridPanel";
      myGridPanel.TabIndex = 7;
      myGridPanel.Dock = DockStyle.Fill;
      // myButtonsPanel
      myButtonsPanel.TabIndex = 8;
      // myAddButton
      myAddButton.Name = "myAddButton";
      myAddButton.TabIndex = 9;
      myAddButton.Text = "&Add";
      myAddButton.Click += AddParameterClick;
      myAddButton.Padding = new Padding(buttonHorizontalPadding, 0, buttonHorizontalPadding, 0);
      myAddButton.AutoSize = true;
      myAddButton.Dock = DockStyle.Top;
      myAddButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      // myRemoveButton
      myRemoveButton.Name = "myRemoveButton";
      myRemoveButton.TabIndex = 10;
      myRemoveButton.Text = "&Remove";
      myRemoveButton.Click += myRemoveButton_Click;
      myRemoveButton.Padding = new Padding(buttonHorizontalPadding, 0, buttonHorizontalPadding, 0);
      myRemoveButton.AutoSize = true;
      myRemoveButton.Dock = DockStyle.Top;
      myRemoveButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      // myMoveDownButton
      myMoveDownButton.Name = "myMoveDownButton";
      myMoveDownButton.TabIndex = 11;
      myMoveDownButton.Text = "Move &Down";
      myMoveDownButton.Click += MoveDownParameterClick;
      myMoveDownButton.Padding = new Padding(buttonHorizontalPadding, 0, buttonHorizontalPadding, 0);
      myMoveDownButton.AutoSize = true;
      myMoveDownButton.Dock = DockStyle.Top;
      myMoveDownButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      // myMoveUpButton
      myMoveUpButton.Name = "myMoveUpButton";
      myMoveUpButton.TabIndex = 12;
      myMoveUpButton.Text = "Move &Up";
      myMoveUpButton.Click += myMoveUpButton_Click;
      myMoveUpButton.Padding = new Padding(buttonHorizontalPadding, 0, buttonHorizontalPadding, 0);
      myMoveUpButton.AutoSize = true;
      myMoveUpButton.Dock = DockStyle.Top;
      myMoveUpButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      // mySignaturePreviewLabel
      mySignaturePreviewLabel.Name = "mySignaturePreviewLabel";
      mySignaturePreviewLabel.TabIndex = 17;
      mySignaturePreviewLabel.Text = "Signature preview:";
      mySignaturePreviewLabel.Dock = DockStyle.Bottom;
      mySignaturePreviewLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      // myPreviewPanel
      myPreviewPanel.TabIndex = 16;
      // mySignaturePreviewTextBox
      mySignaturePreviewTextBox.Multiline = true;
      mySignaturePreviewTextBox.Name = "mySignaturePreviewTextBox";
      mySignaturePreviewTextBox.ReadOnly = true;
      mySignaturePreviewTextBox.TabIndex = 18;
      mySignaturePreviewTextBox.AutoSize = true;
      mySignaturePreviewTextBox.Height = mySignaturePreviewTextBox.PreferredHeight;
      mySignaturePreviewTextBox.Dock = DockStyle.Fill;
      mySignaturePreviewTextBox.Margin = editorMargin;
      myPreviewPanel.Dock = DockStyle.Fill;
      // myUpdateReferencesRadio
      myUpdateReferencesRadio.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
      myUpdateReferencesRadio.Name = "myUpdateReferencesRadio";
      myUpdateReferencesRadio.TabIndex = 14;
      myUpdateReferencesRadio.Text = "M&odify";
      myUpdateReferencesRadio.AutoSize = true;
      myUpdateReferencesRadio.Margin = new Padding(15, 5, 0, 5);
      // myCreateProxyRadio
      myCreateProxyRadio.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
      myCreateProxyRadio.Name = "myCreateProxyRadio";
      myCreateProxyRadio.TabIndex = 15;
      myCreateProxyRadio.Text = "D&elegate via overloading {0}";
      myCreateProxyRadio.CheckedChanged += CreateProxyCheckedChanged;
      myCreateProxyRadio.AutoSize = true;
      myCreateProxyRadio.Margin = new Padding(15, 5, 0, 5);
      // myCallsLabel
      myCallsLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
      myCallsLabel.Name = "myCallsLabel";
      myCallsLabel.TabIndex = 13;
      myCallsLabel.Text = "Calls:";
      // myUpperPanel      
      myUpperPanel.Controls.Add(myNameLabel);
      myUpperPanel.Controls.Add(myNameTextBox);
      myUpperPanel.Controls.Add(myReturnLabel);
      myUpperPanel.Controls.Add(myReturnTypeTextBox);
      myUpperPanel.TabIndex = 0;
      myUpperPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myUpperPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myUpperPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myUpperPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myUpperPanel.Dock = DockStyle.Top;
      myUpperPanel.AutoSize = true;
      // myButtonsPanel
      myButtonsPanel.Controls.Add(myAddButton, 0, 0);
      myButtonsPanel.Controls.Add(myRemoveButton, 0, 1);
      myButtonsPanel.Controls.Add(myMoveDownButton, 0, 3);
      myButtonsPanel.Controls.Add(myMoveUpButton, 0, 2);
      myButtonsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myButtonsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myButtonsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myButtonsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myButtonsPanel.Padding = new Padding(10, 0, 0, 0);
      myButtonsPanel.Dock = DockStyle.Right;
      myButtonsPanel.AutoSize = true;
      // myOptionsPanel
      myOptionsPanel.Controls.Add(myCallsLabel, 0, 0);
      myOptionsPanel.Controls.Add(myUpdateReferencesRadio, 0, 1);
      myOptionsPanel.Controls.Add(myCreateProxyRadio, 0, 2);
      myOptionsPanel.Controls.Add(mySignaturePreviewLabel, 0, 3);
      myOptionsPanel.Controls.Add(myPreviewPanel, 0, 4);
      myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myOptionsPanel.Dock = DockStyle.Bottom;
      myOptionsPanel.AutoSize = true;
      // ChangeSignaturePage
      Controls.Add(myParametersGroupBox);
      Controls.Add(myOptionsPanel);
      Controls.Add(myUpperPanel);
      Name = "ChangeSignaturePage";
      AutoSize = true;
      Dock = DockStyle.Fill;
      MinimumSize = Size = new Size(400, 400);
      myUpperPanel.ResumeLayout(false);
      myOptionsPanel.ResumeLayout(false);
      myButtonsPanel.ResumeLayout(false);
      myParametersPanel.ResumeLayout(false);
      myParametersGroupBox.ResumeLayout(false);
      ResumeLayout(false);
      PerformLayout();
    }

    /// <summary>
    /// Fires for both radio buttons' state, because checking Modify unchecks the proxy radio. The
    /// parameter list is not rebuilt.
    /// </summary>
    private void CreateProxyCheckedChanged(object sender, System.EventArgs e)
    {
      ChangeSignatureViewModel.Model.CreateProxy = myCreateProxyRadio.Checked;
      UpdateUI(false);
    }

    private void AddParameterClick(object sender, System.EventArgs e)
    {
      try
      {
        // With HadParams, the insert position is one before the last parameter, otherwise -1 is
        // passed.
        ChangeSignatureViewModel.Model.Add(ChangeSignatureViewModel.Model.HadParams ? ChangeSignatureViewModel.Model.ChangeSignatureParameters.Length - 1 : -1);
        // The focus index must match where the new parameter landed. For example, with three
        // parameters and HadParams, Add(2) gives length 4 and the new one at 4 − 2 = 2. Without
        // HadParams it is focused at the end, at Length − 1.
        var selectedNodeIndex = ChangeSignatureViewModel.Model.HadParams ? ChangeSignatureViewModel.Model.ChangeSignatureParameters.Length - 2 : ChangeSignatureViewModel.Model.ChangeSignatureParameters.Length - 1;
        // The nodes are rebuilt first so that Nodes[selectedNodeIndex] refers to the new list.
        UpdateUI(true);

        TreeListNode selectedNode = myParametersListControl.Nodes[selectedNodeIndex];
        myParametersListControl.FocusedNode = selectedNode;
        myParametersListControl.FocusedColumn = myParametersListControl.Columns[0];
        // Opens the editor in the first column right away, ready to type.
        myParametersListControl.ShowEditor();

        UpdateUI(false);
      }
      catch (System.Exception ex)
      {
        // Failures are logged and swallowed, so a bad add leaves the dialog open.
        Logger.LogException(ex);
      }
    }

    private void MoveDownParameterClick(object sender, System.EventArgs e)
    {
      var selectedNodeIndex = GetCurrentNodeIndex();
      if (!ChangeSignatureViewModel.Model.CanMoveDown(selectedNodeIndex))
        return;

      // Focus follows the moved parameter to its new index after the nodes are rebuilt.
      ChangeSignatureViewModel.Model.MoveDown(selectedNodeIndex);
      UpdateUI(true);
      myParametersListControl.FocusedNode = myParametersListControl.Nodes[selectedNodeIndex + 1];
      UpdateUI(false);
    }

    private void myMoveUpButton_Click(object sender, System.EventArgs e)
    {
      int index = GetCurrentNodeIndex();
      if (!ChangeSignatureViewModel.Model.CanMoveUp(index))
        return;

      ChangeSignatureViewModel.Model.MoveUp(index);
      UpdateUI(true);
      myParametersListControl.FocusedNode = myParametersListControl.Nodes[index - 1];
      UpdateUI(false);
    }

    private void myNameTextBox_TextChanged(object sender, System.EventArgs e)
    {
      // Each keystroke updates the Name and rebuilds the list.
      ChangeSignatureViewModel.Model.Name = myNameTextBox.Text;
      UpdateUI(true);
    }

    private void MyParametersListControl_OnFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
    {
      // A focus change only refreshes buttons and the preview, because the model itself is
      // unchanged.
      UpdateUI(false);
    }

    private void myRemoveButton_Click(object sender, System.EventArgs e)
    {
      try
      {
        int index = GetCurrentNodeIndex();
        if (index >= 0)
        {
          ChangeSignatureViewModel.Model.Remove(index);
          // When the last parameter was removed, focus steps back by one. For example, removing
          // index 2 of three leaves length 2, so index becomes 1. An emptied list gives -1, and
          // then nothing is focused.
          if (index == ChangeSignatureViewModel.Model.ChangeSignatureParameters.Length)
          {
            index--;
          }
          UpdateUI(true);
          if (index >= 0)
          {
            myParametersListControl.FocusedNode = myParametersListControl.Nodes[index];
          }
        }
      }
      catch (System.Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    public void UpdateUI(bool updateParametersList)
    {
      // ExecuteOrQueue defers the refresh when running it now would re-enter a guarded operation.
      // A queued run can therefore happen after the page is disposed, hence the IsDisposed check.
      ChangeSignatureViewModel.Workflow.Solution.Locks.ReentrancyGuard.ExecuteOrQueue(
        "ChangeSignaturePage.UpdateUI", () =>
          {
            if (IsDisposed)
              return;

            // The Model's queries run under a read lock and assume all documents are committed.
            using (ReadLockCookie.Create())
            {
              var psiFiles = ChangeSignatureViewModel.Workflow.Solution.GetPsiServices().Files;
              psiFiles.AssertAllDocumentAreCommitted();
              var nodeIndex = GetCurrentNodeIndex();
              myMoveDownButton.Enabled = ChangeSignatureViewModel.Model.CanMoveDown(nodeIndex);
              myMoveUpButton.Enabled = ChangeSignatureViewModel.Model.CanMoveUp(nodeIndex);
              myRemoveButton.Enabled = ChangeSignatureViewModel.Model.Removable(nodeIndex);
              myAddButton.Enabled = true;


              var signaturePreview = ChangeSignatureViewModel.Model.GetPreview();
              if (myTextControl != null)
              {
                myDocument.ReplaceText(new TextRange(0, myDocument.GetTextLength()), signaturePreview);
              }
              else
              {
                mySignaturePreviewTextBox.Text = signaturePreview;
                // The plain text box is sized to the preview with a cap. For example, with a font
                // height of 13, three lines give (13 + 2) × 3 = 45, and ten lines would give 150,
                // capped to 100.
                var lines = signaturePreview.SplitByNewLine().Count();
                var lineHeight = (mySignaturePreviewTextBox.Font.Height + 2) * lines;
                lineHeight = lineHeight > 100 ? 100 : lineHeight;
                mySignaturePreviewTextBox.Height = lineHeight;
              }

              if (updateParametersList)
              {
                myParametersListControl.UpdateFromModel();
              }
            }

            // Validators are only updated once the page is hosted in a form.
            if (FindForm() != null)
            {
              Shell.Instance.GetComponent<FormValidators>().GetOrCreate(this).Update();
            }
          });
    }

    /// <summary>
    /// Passes only when the model is valid and GetErrors returns null.
    /// </summary>
    private bool ValidateModel()
    {
      var psiFiles = ChangeSignatureViewModel.Workflow.Solution.GetPsiServices().Files;
      psiFiles.AssertAllDocumentAreCommitted();
      if (!ChangeSignatureViewModel.Model.IsValid)
      {
        return false;
      }
      var text = ChangeSignatureViewModel.Model.GetErrors();
      return text == null;
    }

    private void OnReturnTypeNameChanged(PropertyChangedEventArgs<string> args)
    {
      // Receives the return type text through the data-flow subscription made in the constructor,
      // so it is not fired by the initial assignment.
      ChangeSignatureViewModel.Model.ReturnTypeName = args.New;
      UpdateUI(true);
    }
  }
}
