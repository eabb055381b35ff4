/*
 * Builds the WinForms page of the extract-method refactoring dialog and keeps its controls in
 * two-way sync with an ExtractMethodOptionsModel. The constructor binds the model to a local
 * protocol stub under the control's lifetime, creates the controls, then subscribes model
 * properties to push values into the controls and control events to write values back into the
 * model. Each write-back compares values first, so a value echoed back from the model stops there.
 * UpdateView is the shared refresh path: it rebuilds the access-rights list from the virtual flag
 * and the workflow's private permission, then re-lays out the panel, guarded by myUpdating against
 * re-entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.Validation;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Feature.Services.Validators;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Refactorings.Common.DataModels;
using JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public class ExtractMethodOptionsPagePanel : SafePanel
  {
    /// <summary>
    /// These four strings are both the access-rights combo items and the keys that ModelToLocal and
    /// LocalToModel map to and from ExtractMethodVisibility.
    /// </summary>
    private const string Private = "private";
    private const string Protected = "protected";
    private const string Internal = "internal";
    private const string Public = "public";
    private readonly IExtractMethodWorkflow myWorkflow;
    /// <summary>
    /// Null when the workflow does not implement the modifiers interface, in which case UpdateView
    /// leaves the access-rights list alone.
    /// </summary>
    [CanBeNull] private readonly IExtractMethodWithModifiersWorkflow myWorkflowWithModifiers;
    /// <summary>
    /// Set while UpdateView's queued action runs, so a refresh that arrives during a refresh
    /// returns at once.
    /// </summary>
    private bool myUpdating;
    private readonly ParametersCollection
      myParametersCollection;

    private System.ComponentModel.IContainer components;
    private Label myNameLabel;

    [TextIsValidName("This isn't a valid name", ValidatorSeverity.ERROR)]
    private NameCompletionEdit myNameCompletionPicker;

    private CheckBox myMakeStatic;
    private CheckBox myMakeVirtual;
    private Label myParametersLabel;
    private Panel myParametersPanel;
    private ComboBox myAccessRightsComboBox;
    private Label myAccessRightsLabel;
    private Label myReturnLabel;
    private ComboBox myReturnValueComboBox;
    private TableLayoutPanel myPreviewPanel;
    private readonly TableLayoutPanel myListPanel = new TableLayoutPanel();
    private TableLayoutPanel myUpperPanel = new TableLayoutPanel();
    private TableLayoutPanel myOptionsPanel = new TableLayoutPanel();
    public CodePreviewModel CodePreviewModel { get; private set; }

    public ExtractMethodOptionsPagePanel(IExtractMethodWorkflow workflow,
      ExtractMethodOptionsModel model) : base(
      Shell.Instance.GetComponent<IUIApplication>())
    {
      myWorkflow = workflow;
      myWorkflowWithModifiers =
        workflow as IExtractMethodWithModifiersWorkflow;
      var lifetime = this.DefineWinFormsLifetime();
      var stub = new JetBrains.Platform.RdFramework.LocalProtocolStub(
        Shell.Instance.GetComponent<JetBrains.Application.Threading.IShellLocks>());
      // The model and, later, every parameter list model share this stub, so all of them are bound
      // under the same lifetime.
      model.BindToLocalProtocol(lifetime, stub);

      CodePreviewModel = new CodePreviewModel(lifetime,
        workflow.SourceFile.LanguageType, "");

      // The picker must exist before InitializeComponent, which sets its properties and places it
      // in the upper panel.
      myNameCompletionPicker = new NameCompletionEdit(myWorkflow.Solution,
        workflow.SourceFile, myWorkflow.Solution.GetComponent<
          CompletionPickerEditComponents>());
      InitializeComponent();

      myNameCompletionPicker.SetProperties(model.NewName.Value,
        workflow.AnalysisResult.ReturnValueParameter.Roots,
        myWorkflow.NamingPolicy,
        CSharpLanguage.Instance);
      var previewPanel = new EitherControl(lifetime,
        new CodePreviewControl {CodePreviewModel = CodePreviewModel});
      // Row 1 sits below the "Preview:" label that InitializeComponent puts in row 0.
      myPreviewPanel.Controls.Add(previewPanel, 0, 1);
      foreach (var item in model.PossibleReturnValues)
      {
        myReturnValueComboBox.Items.Add(item);
      }

      myReturnValueComboBox.Enabled = model.ReturnComboEnabled;
      // The index is set after the items are added, so it refers to an entry of
      // PossibleReturnValues.
      myReturnValueComboBox.SelectedIndex = model.ReturnValueIndex.Value;
      myReturnValueComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      myReturnValueComboBox.SelectedIndexChanged += (sender, args) =>
        {
          model.ReturnValueIndex.Value = myReturnValueComboBox.SelectedIndex;
          UpdateView(null, null);
        };

      myParametersCollection = new ParametersCollection(model);
      var eitherControl = new EitherControl(myParametersCollection);
      myListPanel.Controls.Add(
        eitherControl);
      eitherControl.BindToLifetime(lifetime);

      myMakeStatic.Enabled = model.CanMakeStatic;
      model.MakeStatic.Advise(lifetime, b => myMakeStatic.Checked = b);
      model.CanMakeVirtual.Advise(lifetime, b => myMakeVirtual.Enabled = b);
      model.MakeVirtual.Advise(lifetime, b => myMakeVirtual.Checked = b);
      // Writes only when the value differs, so the Advise handler that sets Checked from the model
      // does not cause a second write.
      myMakeStatic.CheckedChanged += (sender, args) =>
        {
          if (model.MakeStatic.Value != myMakeStatic.Checked)
          {
            model.MakeStatic.Value = myMakeStatic.Checked;
          }
        };
      myMakeVirtual.CheckedChanged += (sender, args) =>
        {
          if (model.MakeVirtual.Value != myMakeVirtual.Checked)
          {
            model.MakeVirtual.Value = myMakeVirtual.Checked;
          }
        };

      myNameCompletionPicker.Enabled = model.NameEnabled;
      myNameCompletionPicker.TextChanged += (sender, args) =>
        model.
      NewName.
      Value = myNameCompletionPicker.Text
      .Value;

      myAccessRightsComboBox.Enabled = model.CanChangeAccessRights;
      // Rebuilds the item list whenever private becomes allowed or disallowed, then reselects the
      // model's current access rights among the new items.
      model.EnablePrivate.Advise(lifetime, b =>
      {
        myAccessRightsComboBox.Items.Clear();
        if (b)
          myAccessRightsComboBox.Items.Add(Private);
        myAccessRightsComboBox.Items.Add(Protected);
        myAccessRightsComboBox.Items.Add(Internal);
        myAccessRightsComboBox.Items.Add(Public);
        myAccessRightsComboBox.SelectedItem =
          ModelToLocal(model.AccessRights.Value);
      });
      // Selecting an item, including from code, maps the string back to the enum and stores it
      // only if it changed.
      myAccessRightsComboBox.SelectedValueChanged += (sender, args) =>
      {
        var newValue =
          LocalToModel((string) myAccessRightsComboBox.SelectedItem);
        if (newValue != model.AccessRights.Value)
          model.AccessRights.Value = newValue;
      };
      myAccessRightsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

      myParametersPanel.Enabled = model.CanMoveParameters;

      model.PreviewText.Advise(lifetime, s =>
      {
        CodePreviewModel.Text.Value = s;
      });

      // Each new parameter list model is bound to the stub once, checked through IsBound, before
      // the view refreshes.
      model.Parameters.Advise(lifetime,
        listModel =>
          {
            if (!listModel.IsBound)
              listModel.BindToLocalProtocol(lifetime, stub);
            UpdateView(null, null);
          });
      UpdateView(null, null);
    }

    /// <summary>
    /// Any enum value outside the four known ones throws instead of leaving the combo box without a
    /// selection.
    /// </summary>
    private string ModelToLocal(
      ExtractMethodVisibility accessRightsValue)
    {
      switch (accessRightsValue)
      {
        case ExtractMethodVisibility.Private:
          return Private;
        case ExtractMethodVisibility.Protected:
          return Protected;
        case ExtractMethodVisibility.Internal:
          return Internal;
        case ExtractMethodVisibility.Public:
          return Public;
        default:
          throw new ArgumentOutOfRangeException("accessRightsValue",
            accessRightsValue, null);
      }
    }

    /// <summary>
    /// A null string or any string other than the four constants matches no case and throws.
    /// </summary>
    private ExtractMethodVisibility LocalToModel(string local)
    {
      switch (local)
      {
        case Private:
          return ExtractMethodVisibility.Private;
        case Protected:
          return ExtractMethodVisibility.Protected;
        case Internal:
          return ExtractMethodVisibility.Internal;
        case Public:
          return ExtractMethodVisibility.Public;
      }
      throw new ArgumentOutOfRangeException("local", local, null);
    }

    /// <summary>
    /// Runs its work through ExecuteOrQueueReadLock, so it happens either at once or later under
    /// the read lock. Example: with Private selected and Make Virtual checked, the list becomes
    /// Protected, Internal, Public and the selection moves to Protected.
    /// </summary>
    private void UpdateView(object sender, EventArgs e)
    {
      if (myUpdating)
        return;
      Shell.Instance.GetComponent<JetBrains.Application.Threading.IShellLocks>()
        .ExecuteOrQueueReadLock("Change return value",
          () =>
            {
              myUpdating = true;

              if (myWorkflowWithModifiers != null)
              {
                // An empty selection is treated as Private, so the fallback below still picks a
                // valid item.
                var currentValue = myAccessRightsComboBox.SelectedItem ??
                                   Private;
                myAccessRightsComboBox.Items.Clear();
                if (!myMakeVirtual.Checked &&
                    myWorkflowWithModifiers.EnablePrivate)
                  myAccessRightsComboBox.Items.Add(Private);
                myAccessRightsComboBox.Items.Add(Protected);
                myAccessRightsComboBox.Items.Add(Internal);
                myAccessRightsComboBox.Items.Add(Public);

                // Private cannot stay selected once it is no longer offered, so it falls back to
                // Protected.
                if ((string) currentValue == Private)
                {
                  if (myMakeVirtual.Checked ||
                      !myWorkflowWithModifiers.EnablePrivate)
                    currentValue = Protected;
                }

                myAccessRightsComboBox.SelectedItem = currentValue;
              }
              // Re-lays out the panel so the controls fit the changed list and values.
              PerformLayout();
              myUpdating = false;
            });
    }

    /// <summary>
    /// Disposes the components container, if one exists, before base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private SplitContainer mySplitContainer;

    /// <summary>
    /// Lays out the page: a name and return grid docked on top, and below it a horizontal split
    /// with the parameter list and option checkboxes above the preview. Layout stays suspended
    /// until every control is placed and tab indices are set.
    /// </summary>
    private void InitializeComponent()
    {
      mySplitContainer = new SplitContainer();
      myNameLabel = new Label {TextAlign = ContentAlignment.MiddleLeft};
      myMakeStatic = new CheckBox();
      myMakeVirtual = new CheckBox();
      myParametersLabel = new Label {TextAlign = ContentAlignment.MiddleLeft};
      myParametersPanel = new Panel();
      myAccessRightsComboBox = new ComboBox();
      myAccessRightsLabel = new Label {TextAlign = ContentAlignment.BottomLeft};
      myReturnLabel = new Label {TextAlign = ContentAlignment.MiddleLeft};
      myReturnValueComboBox = new ComboBox();
      myPreviewPanel = new TableLayoutPanel();
      myUpperPanel.SuspendLayout();
      myOptionsPanel.SuspendLayout();
      myParametersPanel.SuspendLayout();
      myPreviewPanel.SuspendLayout();
      mySplitContainer.SuspendLayout();
      
      SuspendLayout();
      // Labels
      myNameLabel.AutoSize = true;
      myNameLabel.Dock = DockStyle.Fill;
      myNameLabel.Name = "myNameLabel";
      myNameLabel.Text = "Na&me:";
      
      myNameCompletionPicker.AcceptsTab = true;
      myNameCompletionPicker.Anchor = ((AnchorStyles) ((((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right))));
      myNameCompletionPicker.Name = "myNameCompletionPicker";
      myNameCompletionPicker.NamingPolicy = null;
      myNameCompletionPicker.AutoSize = true;

      myMakeStatic.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      myMakeStatic.AutoSize = true;
      myMakeStatic.Name = "myMakeStatic";
      myMakeStatic.Text = "Make &Static";
      myMakeStatic.UseVisualStyleBackColor = true;

      myMakeVirtual.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      myMakeVirtual.AutoSize = true;
      myMakeVirtual.Name = "myMakeVirtual";
      myMakeVirtual.Text = "Make &Virtual";
      myMakeVirtual.UseVisualStyleBackColor = true;

      // checkBoxes
      myMakeStatic.Dock = DockStyle.Left;
      myMakeVirtual.Dock = DockStyle.Left;
      myParametersLabel.AutoSize = true;
      myParametersLabel.Name = "myParametersLabel";
      myParametersLabel.Text = "&Parameters:";
      myParametersLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

      myOptionsPanel.Dock = DockStyle.Right;

      myParametersPanel.Name = "myParametersPanel";
      myParametersPanel.Dock = DockStyle.Fill;

      myAccessRightsComboBox.FormattingEnabled = true;
      myAccessRightsComboBox.Name = "myAccessRightsComboBox";
      myAccessRightsComboBox.AutoSize = true;

      myAccessRightsLabel.AutoSize = true;
      myAccessRightsLabel.Name = "myAccessRightsLabel";
      myAccessRightsLabel.Text = "&Access rights:";
      myAccessRightsLabel.Margin= new Padding(0, 7, 0, 0);

      myReturnLabel.AutoSize = true;
      myReturnLabel.Name = "myReturnLabel";
      myReturnLabel.Text = "&Return:";
      myReturnLabel.Dock = DockStyle.Fill;

      myReturnValueComboBox.Dock = DockStyle.Fill;
      myReturnValueComboBox.AutoSize = true;
      myReturnValueComboBox.FormattingEnabled = true;
      myReturnValueComboBox.Name = "myReturnValueComboBox";

      myUpperPanel.Controls.Add(myNameLabel, 0, 0);
      myUpperPanel.Controls.Add(myNameCompletionPicker, 1, 0);
      myUpperPanel.Controls.Add(myReturnValueComboBox, 1, 1);
      myUpperPanel.Controls.Add(myReturnLabel, 0, 1);

      myUpperPanel.AutoSize = true;
      myUpperPanel.ColumnStyles.Add(
        new ColumnStyle(SizeType.AutoSize));
      myUpperPanel.ColumnStyles.Add(
        new ColumnStyle(SizeType.AutoSize));
      myUpperPanel.RowStyles.Add(
        new RowStyle(SizeType.AutoSize));
      myUpperPanel.RowStyles.Add(
        new RowStyle(SizeType.AutoSize));

      // myOptionsPanel
      myOptionsPanel.AutoSize = true;

      myOptionsPanel.Controls.Add(myAccessRightsComboBox, 1, 2);
      myOptionsPanel.Controls.Add(myAccessRightsLabel, 0, 2);
      myOptionsPanel.Controls.Add(myMakeStatic, 0, 0);

      // myPreviewPanel
      myPreviewPanel.Name = "myPreviewPanel";
      myPreviewPanel.Dock = DockStyle.Fill;
      myPreviewPanel.AutoSize = true;
      myPreviewPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;

      myUpperPanel.Dock = DockStyle.Top;
      myUpperPanel.Padding = new Padding(0, 0, 0, 10);

      myListPanel.Dock = DockStyle.Fill;
      myParametersPanel.Controls.Add(myListPanel);
      myParametersPanel.Controls.Add(myOptionsPanel);
      myParametersPanel.TabStop = false;
      myParametersPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      myParametersPanel.Dock = DockStyle.Fill;
      myParametersPanel.AutoSize = true;

      var parametersTableLayoutPanel = new TableLayoutPanel();
      parametersTableLayoutPanel.Controls.Add(myParametersLabel);
      parametersTableLayoutPanel.AutoSize = true;
      parametersTableLayoutPanel.Dock = DockStyle.Top;

      myParametersPanel.MinimumSize = new Size(200, 150);

      mySplitContainer.TabStop = false;
      myPreviewPanel.Controls.Add(new Label{Text = "Preview:", Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleLeft, AutoSize = true, TabIndex=14}, 0, 0);

      mySplitContainer.Dock = DockStyle.Fill;
      mySplitContainer.Panel2.Controls.Add(myPreviewPanel);
      mySplitContainer.Panel1.Controls.Add(myParametersPanel);
      mySplitContainer.Orientation = Orientation.Horizontal;
      mySplitContainer.AutoSize = true;

      Controls.Add(mySplitContainer);
      Controls.Add(myUpperPanel);
      
      // tabIndexes
      myUpperPanel.TabIndex = 0;
      myUpperPanel.TabStop = false;
      
      myNameLabel.TabIndex = 1;
      
      myNameCompletionPicker.TabIndex = 2;

      myReturnLabel.TabIndex = 3;
      
      myReturnValueComboBox.TabIndex = 4;

      mySplitContainer.TabIndex = 5;
      mySplitContainer.TabStop = false;
      
      mySplitContainer.Panel1.TabIndex = 6;
      mySplitContainer.Panel1.TabStop = false;
      
      myParametersPanel.TabIndex = 7;
      myParametersPanel.TabStop = false;
      
      myParametersLabel.TabIndex = 8;
      
      myListPanel.TabIndex = 9;
      myListPanel.TabStop = false;
      
      myOptionsPanel.TabIndex = 10;
      myOptionsPanel.TabStop = false;
      
      myMakeStatic.TabIndex = 11;
      
      myMakeVirtual.TabIndex = 12;
      
      myAccessRightsLabel.TabIndex = 13;
      
      myAccessRightsComboBox.TabIndex = 14;

      mySplitContainer.Panel2.TabIndex = 15;
      mySplitContainer.Panel2.TabStop = false;
      
      myPreviewPanel.TabIndex = 16;
      myPreviewPanel.TabStop = false;
      
      myOptionsPanel.Controls.Add(myMakeVirtual, 0, 1);
      myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myOptionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
      myOptionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
      
      myPreviewPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myPreviewPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      myPreviewPanel.MinimumSize = new Size(200, 150);
      
      Name = "ExtractMethodOptionsPagePanel";
      AutoSize = true;
      MinimumSize = new Size(400, 500);



      myUpperPanel.ResumeLayout(false);
      myOptionsPanel.ResumeLayout(false);
      myParametersPanel.ResumeLayout(false);
      myPreviewPanel.ResumeLayout(false);
      mySplitContainer.ResumeLayout();
      ResumeLayout(false);
      PerformLayout();
    }
 
  }
}
