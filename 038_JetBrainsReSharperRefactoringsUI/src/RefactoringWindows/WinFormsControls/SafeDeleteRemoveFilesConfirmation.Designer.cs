namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  partial class SafeDeleteRemoveFilesConfirmation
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
      this.myRemoveFilesCheck = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // myRemoveFilesCheck
      // 
      this.myRemoveFilesCheck.AutoSize = true;
      this.myRemoveFilesCheck.Location = new System.Drawing.Point(4, 4);
      this.myRemoveFilesCheck.Name = "checkBox1";
      this.myRemoveFilesCheck.Size = new System.Drawing.Size(118, 17);
      this.myRemoveFilesCheck.TabIndex = 0;
      this.myRemoveFilesCheck.Text = "&Remove empty files";
      this.myRemoveFilesCheck.UseVisualStyleBackColor = true;
      // 
      // SafeDeleteRemoveFilesConfirmation
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.myRemoveFilesCheck);
      this.Name = "SafeDeleteRemoveFilesConfirmation";
      this.Size = new System.Drawing.Size(335, 37);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.CheckBox myRemoveFilesCheck;
  }
}
