/*
 * WinForms control that picks how the change-signature refactoring fills a parameter value at call
 * sites, with one radio button per DefaultParameterSelection. The constructor binds the model to a
 * local protocol stub and pairs each selection with its radio and dependent controls. It then
 * hides the choices the model marks invisible, checks the model's current selection, and pushes
 * radio and text-box changes back into the model. The validator checks the typed value with the
 * change model's expression test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;
using JetBrains.DataFlow;
using JetBrains.Platform.RdFramework;
using JetBrains.ReSharper.Refactorings.ChangeSignature;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.UI.Validation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  public class DefaultParameterValueWindow : UserControl, IValidatorProvider
  {
    private readonly DefaultParameterValueModel myModel;
    private readonly ChangeSignatureModel myChangeModel;
    /// <summary>
    /// The list order must match the radios' top-to-bottom layout, because HideChoice shifts every
    /// later visible entry upward.
    /// </summary>
    private readonly List<ChoiceControls> myChoiceControls;
    
    private class ChoiceControls
    {
      public readonly DefaultParameterSelection Choice;
      public readonly RadioButton RadioButton;
      public readonly Control[] OtherControls;

      public ChoiceControls(DefaultParameterSelection choice, RadioButton radioButton, params Control[] otherControls)
      {
        Choice = choice;
        RadioButton = radioButton;
        OtherControls = otherControls;
      }
    }

    internal DefaultParameterValueWindow(DefaultParameterValueModel rdModel, IShellLocks locks, Lifetime lifetime, ChangeSignatureModel changeModel) 
    {
      InitializeComponent();

      myChangeModel = changeModel;
      mySpecifyValueRb.CheckedChanged += delegate
      {
        if (mySpecifyValueRb.Checked)
          mySpecifyValueTextBox.Focus();
      };

      // The model is identified and bound to a local stub protocol for the given lifetime, so its
      // Selection and SpecifyValueText properties can be read and written here.
      var protocol = new LocalProtocolStub(locks);
      rdModel.Identify(protocol.Identities);
      rdModel.Bind(lifetime, protocol, "DefaultParameterValueWindow::LocalProtoStub");

      myChoiceControls = new List<ChoiceControls>
      {
        new ChoiceControls(DefaultParameterSelection.NonCompilable, myNonCompilableRb),
        new ChoiceControls(DefaultParameterSelection.Default, myDefaultValueRb, myDefaultValueLabel),
        new ChoiceControls(DefaultParameterSelection.Unique, myUniqueValueRb),
        new ChoiceControls(DefaultParameterSelection.NewLocal, myCreateNewLocalRb),
        new ChoiceControls(DefaultParameterSelection.ResolveByTool, myResolveByToolRb),
        new ChoiceControls(DefaultParameterSelection.SpecifyValue, mySpecifyValueRb, mySpecifyValueTextBox)
      };

      foreach (var controls in myChoiceControls)
      {
        // The designer checks no radio, so this first pass disables every dependent control, such
        // as the default label and the value text box.
        UpdateEnabled(controls);

        var _controls = controls;
        controls.RadioButton.CheckedChanged += delegate
        {
          UpdateEnabled(_controls);
          // The radio being unchecked also raises CheckedChanged but only updates its enabled
          // state. The model is written only when the value differs, so echoing the model's own
          // value causes no extra write.
          if (_controls.RadioButton.Checked && myModel.Selection.Value != _controls.Choice)
            myModel.Selection.Value = _controls.Choice;
        };
      }

      // The handlers above read myModel, so it must be set before any radio changes state. The
      // first such change is the Checked assignment below.
      myModel = rdModel;
      myDefaultValueLabel.Text = rdModel.DefaultLabelText;
      
      if (!rdModel.IsUniqueVisible)
        HideChoice(DefaultParameterSelection.Unique);
      else
        myUniqueValueRb.Text = rdModel.UniqueValueText;

      if (!rdModel.IsDefaultVisible)
        HideChoice(DefaultParameterSelection.Default);

      if (!rdModel.IsLocalVisible)
        HideChoice(DefaultParameterSelection.NewLocal);

      // Checking the radio of the current selection runs its handler, which enables that choice's
      // dependent controls. The model already holds this value, so it is not rewritten.
      FindChoiceControls(rdModel.Selection.Value).RadioButton.Checked = true;
      mySpecifyValueTextBox.TextChanged += (sender, args) => myModel.SpecifyValueText.Value = mySpecifyValueTextBox.Text;
    }

    private static void UpdateEnabled(ChoiceControls controls)
    {
      foreach (var control in controls.OtherControls)
        control.Enabled = controls.RadioButton.Checked;
    }

    /// <summary>
    /// Hides one choice and closes the gap below it. Example: hiding Unique at top 49, the next
    /// visible radio is NewLocal at 72, giving a delta of 23. NewLocal moves to 49, ResolveByTool
    /// from 95 to 72, SpecifyValue from 118 to 95 and its text box from 141 to 118. The control's
    /// height drops from 184 to 161.
    /// </summary>
    private void HideChoice(DefaultParameterSelection choice)
    {
      SuspendLayout();
      var hideIndex = FindChoiceIndex(choice);
      var controlsToHide = myChoiceControls[hideIndex];
      var previousTop = controlsToHide.RadioButton.Top;
      controlsToHide.RadioButton.Visible = false;
      foreach (var control in controlsToHide.OtherControls)
        control.Visible = false;
      
      int? heightDelta = null;
      for (var i = hideIndex + 1; i < myChoiceControls.Count; i++)
      {
        var controls = myChoiceControls[i];
        if (!controls.RadioButton.Visible)
          continue;
        // Hidden entries are skipped, so each successive hide measures against the next
        // still-visible radio's already shifted Top.
        if (heightDelta == null)
          heightDelta = controls.RadioButton.Top - previousTop;
        controls.RadioButton.Top -= (int) heightDelta;
        foreach (var control in controls.OtherControls)
          control.Top -= (int) heightDelta;
      }
      // A null delta, when nothing visible lies below, compares false, so the height stays
      // unchanged.
      if (heightDelta > 0)
        Height -= (int) heightDelta;

      ResumeLayout(false);
      PerformLayout();
    }

    private int FindChoiceIndex(DefaultParameterSelection choice)
    {
      return myChoiceControls.FindIndex(controls => controls.Choice == choice);
    }

    private ChoiceControls FindChoiceControls(DefaultParameterSelection choice)
    {
      // A selection missing from the list gives index -1, and the list indexer then throws
      // ArgumentOutOfRangeException.
      return myChoiceControls[FindChoiceIndex(choice)];
    }

    /// <summary>
    /// Each read builds a new TextValidator and attaches another CheckedChanged handler, so the
    /// validator re-evaluates when the specify-value radio toggles. The text is trimmed before the
    /// change model tests it as an expression.
    /// </summary>
    IEnumerable<IValidator> IValidatorProvider.Validators
    {
      get
      {
        var valueValidator = new TextValidator(mySpecifyValueTextBox, ValidatorSeverity.Warning, "Value should be a correct expression",
          text => myChangeModel.IsValidExpression(text.Trim()), Shell.Instance.GetComponent<IWindowsHookManager>(), Shell.Instance.GetComponent<IUIApplication>());
        mySpecifyValueRb.CheckedChanged += delegate { valueValidator.Update(); };
        return new IValidator[] {valueValidator};
      }
    }

    #region Windows Form Designer generated code

    private IContainer components = null;
    private RadioButton myNonCompilableRb;
    private RadioButton myDefaultValueRb;
    private RadioButton mySpecifyValueRb;
    private TextBox mySpecifyValueTextBox;
    private RadioButton myUniqueValueRb;
    private RadioButton myCreateNewLocalRb;
    private Label myDefaultValueLabel;
    private RadioButton myResolveByToolRb;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      myNonCompilableRb = new System.Windows.Forms.RadioButton();
      myDefaultValueRb = new System.Windows.Forms.RadioButton();
      mySpecifyValueRb = new System.Windows.Forms.RadioButton();
      mySpecifyValueTextBox = new System.Windows.Forms.TextBox();
      myUniqueValueRb = new System.Windows.Forms.RadioButton();
      myCreateNewLocalRb = new System.Windows.Forms.RadioButton();
      myDefaultValueLabel = new System.Windows.Forms.Label();
      myResolveByToolRb = new System.Windows.Forms.RadioButton();
      this.SuspendLayout();
      // 
      // myNonCompilableRb
      // 
      myNonCompilableRb.AutoSize = true;
      myNonCompilableRb.Location = new System.Drawing.Point(3, 3);
      myNonCompilableRb.Name = "myNonCompilableRb";
      myNonCompilableRb.Size = new System.Drawing.Size(263, 17);
      myNonCompilableRb.TabIndex = 0;
      myNonCompilableRb.TabStop = true;
      myNonCompilableRb.Text = "Leave code non-compilable, I\'ll correct calls myself";
      myNonCompilableRb.UseVisualStyleBackColor = true;
      // 
      // myDefaultValueRb
      // 
      myDefaultValueRb.Location = new System.Drawing.Point(3, 26);
      myDefaultValueRb.Name = "myDefaultValueRb";
      myDefaultValueRb.Size = new System.Drawing.Size(127, 17);
      myDefaultValueRb.TabIndex = 1;
      myDefaultValueRb.TabStop = true;
      myDefaultValueRb.Text = "Use";
      myDefaultValueRb.UseVisualStyleBackColor = true;
      // 
      // mySpecifyValueRb
      // 
      mySpecifyValueRb.AutoSize = true;
      mySpecifyValueRb.Location = new System.Drawing.Point(3, 118);
      mySpecifyValueRb.Name = "mySpecifyValueRb";
      mySpecifyValueRb.Size = new System.Drawing.Size(138, 17);
      mySpecifyValueRb.TabIndex = 5;
      mySpecifyValueRb.TabStop = true;
      mySpecifyValueRb.Text = "Use the following value:";
      mySpecifyValueRb.UseVisualStyleBackColor = true;
      // 
      // mySpecifyValueTextBox
      // 
      mySpecifyValueTextBox.Location = new System.Drawing.Point(3, 141);
      mySpecifyValueTextBox.Name = "mySpecifyValueTextBox";
      mySpecifyValueTextBox.Size = new System.Drawing.Size(263, 20);
      mySpecifyValueTextBox.TabIndex = 6;
      // 
      // myUniqueValueRb
      // 
      myUniqueValueRb.AutoSize = true;
      myUniqueValueRb.Location = new System.Drawing.Point(3, 49);
      myUniqueValueRb.Name = "myUniqueValueRb";
      myUniqueValueRb.Size = new System.Drawing.Size(308, 17);
      myUniqueValueRb.TabIndex = 2;
      myUniqueValueRb.TabStop = true;
      myUniqueValueRb.Text = "Use unique value of type \'TYPE\' at the point of call (if exists)";
      myUniqueValueRb.UseVisualStyleBackColor = true;
      // 
      // myCreateNewLocalRb
      // 
      myCreateNewLocalRb.AutoSize = true;
      myCreateNewLocalRb.Location = new System.Drawing.Point(3, 72);
      myCreateNewLocalRb.Name = "myCreateNewLocalRb";
      myCreateNewLocalRb.Size = new System.Drawing.Size(202, 17);
      myCreateNewLocalRb.TabIndex = 3;
      myCreateNewLocalRb.TabStop = true;
      myCreateNewLocalRb.Text = "Create a new local variable and use it";
      myCreateNewLocalRb.UseVisualStyleBackColor = true;
      // 
      // myDefaultValueLabel
      // 
      myDefaultValueLabel.AutoSize = true;
      myDefaultValueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F,
        ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)));
      myDefaultValueLabel.Location = new System.Drawing.Point(42, 28);
      myDefaultValueLabel.Name = "myDefaultValueLabel";
      myDefaultValueLabel.Size = new System.Drawing.Size(27, 13);
      myDefaultValueLabel.TabIndex = 1;
      myDefaultValueLabel.Text = "null";
      // 
      // myResolveByToolRb
      // 
      myResolveByToolRb.AutoSize = true;
      myResolveByToolRb.Location = new System.Drawing.Point(3, 95);
      myResolveByToolRb.Name = "myResolveByToolRb";
      myResolveByToolRb.Size = new System.Drawing.Size(126, 17);
      myResolveByToolRb.TabIndex = 4;
      myResolveByToolRb.TabStop = true;
      myResolveByToolRb.Text = "Resolve with call tree";
      myResolveByToolRb.UseVisualStyleBackColor = true;
      // 
      // DefaultParameterValueWindow
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(myResolveByToolRb);
      this.Controls.Add(myDefaultValueLabel);
      this.Controls.Add(myCreateNewLocalRb);
      this.Controls.Add(myUniqueValueRb);
      this.Controls.Add(mySpecifyValueTextBox);
      this.Controls.Add(mySpecifyValueRb);
      this.Controls.Add(myDefaultValueRb);
      this.Controls.Add(myNonCompilableRb);
      this.Name = "DefaultParameterValueWindow";
      this.Size = new System.Drawing.Size(404, 184);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
