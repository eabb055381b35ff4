namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  partial class SafeDeletePageOverridableMember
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
      this.myRemoveAllRadio = new System.Windows.Forms.RadioButton();
      this.myRemoveAllInheritors = new System.Windows.Forms.RadioButton();
      this.myRemoveSingle = new System.Windows.Forms.RadioButton();
      this.SuspendLayout();
      // 
      // myRemoveAllRadio
      // 
      this.myRemoveAllRadio.AutoSize = true;
      this.myRemoveAllRadio.Location = new System.Drawing.Point(21, 13);
      this.myRemoveAllRadio.Name = "myRemoveAllRadio";
      this.myRemoveAllRadio.Size = new System.Drawing.Size(157, 17);
      this.myRemoveAllRadio.TabIndex = 0;
      this.myRemoveAllRadio.TabStop = true;
      this.myRemoveAllRadio.Text = "Remove &WHOLE hierarchy.";
      this.myRemoveAllRadio.UseVisualStyleBackColor = true;
      // 
      // myRemoveAllInheritors
      // 
      this.myRemoveAllInheritors.AutoSize = true;
      this.myRemoveAllInheritors.Location = new System.Drawing.Point(21, 38);
      this.myRemoveAllInheritors.Name = "myRemoveAllInheritors";
      this.myRemoveAllInheritors.Size = new System.Drawing.Size(189, 17);
      this.myRemoveAllInheritors.TabIndex = 1;
      this.myRemoveAllInheritors.TabStop = true;
      this.myRemoveAllInheritors.Text = "Remove {0} and all &INHERITORS.";
      this.myRemoveAllInheritors.UseVisualStyleBackColor = true;
      // 
      // myRemoveSingle
      // 
      this.myRemoveSingle.AutoSize = true;
      this.myRemoveSingle.Location = new System.Drawing.Point(21, 64);
      this.myRemoveSingle.Name = "myRemoveSingle";
      this.myRemoveSingle.Size = new System.Drawing.Size(226, 17);
      this.myRemoveSingle.TabIndex = 2;
      this.myRemoveSingle.TabStop = true;
      this.myRemoveSingle.Text = "Remove &SINGLE member of the hierarchy.";
      this.myRemoveSingle.UseVisualStyleBackColor = true;
      // 
      // SafeDeletePageOverridableMember
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.myRemoveSingle);
      this.Controls.Add(this.myRemoveAllInheritors);
      this.Controls.Add(this.myRemoveAllRadio);
      this.Name = "SafeDeletePageOverridableMember";
      this.Size = new System.Drawing.Size(339, 95);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.RadioButton myRemoveAllRadio;
    private System.Windows.Forms.RadioButton myRemoveAllInheritors;
    private System.Windows.Forms.RadioButton myRemoveSingle;
  }
}
