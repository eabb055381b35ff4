namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  partial class SafeDeletePageReplaceTypeUsages
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.myRadioConflict = new System.Windows.Forms.RadioButton();
      this.myRadionBaseType = new System.Windows.Forms.RadioButton();
      this.myRadioInheritor = new System.Windows.Forms.RadioButton();
      this.SuspendLayout();
      // 
      // myRadioConflict
      // 
      this.myRadioConflict.AutoSize = true;
      this.myRadioConflict.Location = new System.Drawing.Point(14, 9);
      this.myRadioConflict.Name = "myRadioConflict";
      this.myRadioConflict.Size = new System.Drawing.Size(94, 17);
      this.myRadioConflict.TabIndex = 0;
      this.myRadioConflict.TabStop = true;
      this.myRadioConflict.Text = "Report conflict";
      this.myRadioConflict.UseVisualStyleBackColor = true;
      // 
      // myRadionBaseType
      // 
      this.myRadionBaseType.AutoSize = true;
      this.myRadionBaseType.Location = new System.Drawing.Point(14, 34);
      this.myRadionBaseType.Name = "myRadionBaseType";
      this.myRadionBaseType.Size = new System.Drawing.Size(153, 17);
      this.myRadionBaseType.TabIndex = 1;
      this.myRadionBaseType.TabStop = true;
      this.myRadionBaseType.Text = "Replace with base type {0}";
      this.myRadionBaseType.UseVisualStyleBackColor = true;
      // 
      // myRadioInheritor
      // 
      this.myRadioInheritor.AutoSize = true;
      this.myRadioInheritor.Location = new System.Drawing.Point(14, 59);
      this.myRadioInheritor.Name = "myRadioInheritor";
      this.myRadioInheritor.Size = new System.Drawing.Size(165, 17);
      this.myRadioInheritor.TabIndex = 2;
      this.myRadioInheritor.TabStop = true;
      this.myRadioInheritor.Text = "Replace with derived type {0}";
      this.myRadioInheritor.UseVisualStyleBackColor = true;
      // 
      // SafeDeletePageReplaceTypeUsages
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.myRadioInheritor);
      this.Controls.Add(this.myRadionBaseType);
      this.Controls.Add(this.myRadioConflict);
      this.Name = "SafeDeletePageReplaceTypeUsages";
      this.Size = new System.Drawing.Size(639, 88);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.RadioButton myRadioConflict;
    private System.Windows.Forms.RadioButton myRadionBaseType;
    private System.Windows.Forms.RadioButton myRadioInheritor;
  }
}
