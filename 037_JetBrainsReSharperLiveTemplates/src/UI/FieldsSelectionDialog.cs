/*
 * Shows a modal WinForms dialog where the user picks which automatically inserted fields to keep
 * in a new template and which context it applies in. The text editor shows a preview made by
 * applying the text changes of every selected field to the template's stored text. The field
 * selection control raises an event on each change, and the preview is rebuilt each time. Only the
 * OK click writes back, setting the template's text and context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Context;
using JetBrains.ReSharper.LiveTemplates.TemplateBuilder;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.LiveTemplates.UI
{
  public class FieldsSelectionDialog : Form
  {
    /// <summary>
    /// Sentinel first entry of the context list; when it is chosen on OK, the template's context is
    /// set to null.
    /// </summary>
    private const string NoContext = "Everywhere";

    private readonly Container myComponents;

    private readonly FieldSelectionControl myFieldSelectionControl;
    private readonly TemplateBuildingData myTemplateBuildingData;
    private readonly TemplateTextEditor myTemplateTextEditor;

    private Label label1;
    private Label label2;
    private Label label3;
    private Label label4;
    private Button myCancelButton;
    private ComboBox myContextCombo;
    private Button myOKButton;
    private Panel myTextPanel;
    private Panel myVariablesPanel;

    public FieldsSelectionDialog(TemplateBuildingData templateBuildingData, IUIApplication environment)
    {
      if (templateBuildingData == null) throw new ArgumentNullException("templateBuildingData");
      myTemplateBuildingData = templateBuildingData;

      InitializeComponent();

      // The editor sits in a dummy window frame and starts from the template itself;
      // BuildTemplateText then replaces its text with the preview.
      myTemplateTextEditor = new TemplateTextEditor(WindowFrame.CreateDummyFrame(Shell.Instance.GetComponent<IShellLocks>()), environment)
                             {
                               Dock = DockStyle.Fill,
                               Template = myTemplateBuildingData.TemplateBuilderResult.Template
                             };

      myTextPanel.Controls.Add(myTemplateTextEditor);

      myFieldSelectionControl = new FieldSelectionControl(templateBuildingData, environment) { Dock = DockStyle.Fill };
      myVariablesPanel.Controls.Add(myFieldSelectionControl);

      // The preview is built once before the handler is attached, so the editor matches the
      // initial selection even if no change event ever fires.
      BuildTemplateText();
      myFieldSelectionControl.SelectedFieldsChanged +=
        MyFieldSelectionControl_OnSelectedFieldsChanged;

      Icon = Shell.Instance.GetComponent<IWindowBranding>().WindowIcon.Value;

      myContextCombo.Items.Add(NoContext);
      var templateContexts = templateBuildingData.TemplateBuilderResult.ContextCandidates;
      foreach (var context in templateContexts)
        myContextCombo.Items.Add(context);

      // With candidates, index 1 (the first candidate) is preselected; with none, only the
      // sentinel exists, so it is selected and the combo is disabled. Example: two candidates A
      // and B give the items Everywhere, A, B, with A selected.
      if (templateContexts.Count > 0)
        myContextCombo.SelectedIndex = 1;
      else
      {
        myContextCombo.SelectedIndex = 0;
        myContextCombo.Enabled = false;
      }
    }

    private void MyFieldSelectionControl_OnSelectedFieldsChanged(object sender, EventArgs e)
    {
      BuildTemplateText();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && myComponents != null)
        myComponents.Dispose();

      base.Dispose(disposing);
    }

    private void BuildTemplateText()
    {
      myTemplateTextEditor.Text = EvaluateTemplateText();
    }

    /// <summary>
    /// Changes are gathered in field order from selected fields only and applied together to the
    /// stored template text. That text stays unmodified until OK, so repeated previews never stack
    /// edits.
    /// </summary>
    private string EvaluateTemplateText()
    {
      var changes = new List<TextChangeBase>();
      foreach (var field in myTemplateBuildingData.TemplateBuilderResult.Fields)
      {
        if (myTemplateBuildingData.IsSelected(field))
          changes.AddRange(field.Changes);
      }

      var text = myTemplateBuildingData.TemplateBuilderResult.Template.Text;
      return TextChangeBase.Apply(text, changes);
    }

    private void OKButtonClick(object sender, EventArgs e)
    {
      // Runs before the dialog closes, because the OK button's DialogResult closes the form after
      // Click; Cancel skips this and leaves the template untouched.
      var template = myTemplateBuildingData.TemplateBuilderResult.Template;
      template.Text = EvaluateTemplateText();

      if (Equals(myContextCombo.SelectedItem, NoContext))
        // Everywhere
        template.Context = null;
      else
        template.Context = (ITemplateContext) myContextCombo.SelectedItem;
    }

    /// <summary>
    /// The text panel is anchored on all sides, so it takes any extra height, while the variables
    /// panel, context row and buttons stay anchored to the bottom. AcceptButton and CancelButton
    /// map Enter and Escape to the two buttons.
    /// </summary>
    private void InitializeComponent()
    {
      label1 = new Label();
      myTextPanel = new Panel();
      label2 = new Label();
      label3 = new Label();
      myVariablesPanel = new Panel();
      myCancelButton = new Button();
      myOKButton = new Button();
      label4 = new Label();
      myContextCombo = new ComboBox();
      SuspendLayout();
      // 
      // label1
      // 
      label1.Location = new System.Drawing.Point(12, 9);
      label1.Name = "label1";
      label1.Size = new System.Drawing.Size(432, 32);
      label1.TabIndex = 0;
      label1.Text =
        "ReSharper has automatically inserted fields to the template text. Choose which fields you want to leave and which not.";
      // 
      // myTextPanel
      // 
      myTextPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      myTextPanel.Location = new System.Drawing.Point(15, 60);
      myTextPanel.Name = "myTextPanel";
      myTextPanel.Size = new System.Drawing.Size(441, 160);
      myTextPanel.TabIndex = 1;
      // 
      // label2
      // 
      label2.Location = new System.Drawing.Point(12, 41);
      label2.Name = "label2";
      label2.Size = new System.Drawing.Size(100, 16);
      label2.TabIndex = 0;
      label2.Text = "Template &text:";
      // 
      // label3
      // 
      label3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      label3.Location = new System.Drawing.Point(12, 223);
      label3.Name = "label3";
      label3.Size = new System.Drawing.Size(112, 16);
      label3.TabIndex = 2;
      label3.Text = "Template &variables:";
      // 
      // myVariablesPanel
      // 
      myVariablesPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      myVariablesPanel.Location = new System.Drawing.Point(15, 242);
      myVariablesPanel.Name = "myVariablesPanel";
      myVariablesPanel.Size = new System.Drawing.Size(441, 154);
      myVariablesPanel.TabIndex = 3;
      // 
      // myCancelButton
      // 
      myCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      myCancelButton.DialogResult = DialogResult.Cancel;
      myCancelButton.Location = new System.Drawing.Point(381, 429);
      myCancelButton.Name = "myCancelButton";
      myCancelButton.Size = new System.Drawing.Size(75, 23);
      myCancelButton.TabIndex = 5;
      myCancelButton.Text = "Cancel";
      // 
      // myOKButton
      // 
      myOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      myOKButton.DialogResult = DialogResult.OK;
      myOKButton.Location = new System.Drawing.Point(278, 429);
      myOKButton.Name = "myOKButton";
      myOKButton.Size = new System.Drawing.Size(97, 23);
      myOKButton.TabIndex = 4;
      myOKButton.Text = "&Create and Edit";
      myOKButton.Click += OKButtonClick;
      // 
      // label4
      // 
      label4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      label4.AutoSize = true;
      label4.Location = new System.Drawing.Point(15, 405);
      label4.Name = "label4";
      label4.Size = new System.Drawing.Size(46, 13);
      label4.TabIndex = 6;
      label4.Text = "Context:";
      // 
      // myContextCombo
      // 
      myContextCombo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      myContextCombo.DisplayMember = "Description";
      myContextCombo.DropDownStyle = ComboBoxStyle.DropDownList;
      myContextCombo.FormattingEnabled = true;
      myContextCombo.Location = new System.Drawing.Point(67, 402);
      myContextCombo.Name = "myContextCombo";
      myContextCombo.Size = new System.Drawing.Size(389, 21);
      myContextCombo.TabIndex = 7;
      // 
      // FieldsSelectionDialog
      // 
      AcceptButton = myOKButton;
      AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      CancelButton = myCancelButton;
      ClientSize = new System.Drawing.Size(468, 464);
      Controls.Add(myContextCombo);
      Controls.Add(label4);
      Controls.Add(myOKButton);
      Controls.Add(myCancelButton);
      Controls.Add(myVariablesPanel);
      Controls.Add(label3);
      Controls.Add(label2);
      Controls.Add(myTextPanel);
      Controls.Add(label1);
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "FieldsSelectionDialog";
      ShowInTaskbar = false;
      SizeGripStyle = SizeGripStyle.Hide;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Select Fields and Context for New Template";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
