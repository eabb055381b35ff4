namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  partial class SafeDeletePage2TypeElement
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
      this.myRemoveSingleButton = new System.Windows.Forms.RadioButton();
      this.myRemoveHierarchtButton = new System.Windows.Forms.RadioButton();
      this.myLableText = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // myRemoveSingleButton
      // 
      this.myRemoveSingleButton.AutoSize = true;
      this.myRemoveSingleButton.Location = new System.Drawing.Point(32, 20);
      this.myRemoveSingleButton.Name = "myRemoveSingleButton";
      this.myRemoveSingleButton.Size = new System.Drawing.Size(82, 17);
      this.myRemoveSingleButton.TabIndex = 0;
      this.myRemoveSingleButton.TabStop = true;
      this.myRemoveSingleButton.Text = "Remove {0}";
      this.myRemoveSingleButton.UseVisualStyleBackColor = true;
      // 
      // myRemoveHierarchtButton
      // 
      this.myRemoveHierarchtButton.AutoSize = true;
      this.myRemoveHierarchtButton.Location = new System.Drawing.Point(32, 43);
      this.myRemoveHierarchtButton.Name = "myRemoveHierarchtButton";
      this.myRemoveHierarchtButton.Size = new System.Drawing.Size(180, 17);
      this.myRemoveHierarchtButton.TabIndex = 1;
      this.myRemoveHierarchtButton.TabStop = true;
      this.myRemoveHierarchtButton.Text = "Remove {0} and &all descendants";
      this.myRemoveHierarchtButton.UseVisualStyleBackColor = true;
      // 
      // myLableText
      // 
      this.myLableText.AutoSize = true;
      this.myLableText.Location = new System.Drawing.Point(4, 4);
      this.myLableText.Name = "label1";
      this.myLableText.Size = new System.Drawing.Size(110, 13);
      this.myLableText.TabIndex = 2;
      this.myLableText.Text = "{0} has derived types:";
      // 
      // SafeDeletePage2TypeElement
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.myLableText);
      this.Controls.Add(this.myRemoveHierarchtButton);
      this.Controls.Add(this.myRemoveSingleButton);
      this.Name = "SafeDeletePage2TypeElement";
      this.Size = new System.Drawing.Size(473, 70);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.RadioButton myRemoveSingleButton;
    private System.Windows.Forms.RadioButton myRemoveHierarchtButton;
    private System.Windows.Forms.Label myLableText;
  }
}
