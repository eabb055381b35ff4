/*
 * A WinForms page with two radio buttons that choose whether overloads are renamed, kept in step
 * with the RenameOverloadsPage model's RenameOverloads value.
 */
using System.Windows.Forms;
using JetBrains.Platform.RdFramework;
using JetBrains.ReSharper.Refactorings.Rename;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  public class RenameOverloadsWindow : UserControl
  {
    private RadioButton myYesRename;
    private RadioButton myNoRename;

    public RenameOverloadsWindow(RenameWorkflow workflow, RenameOverloadsPage rdModel)
    {
      // The model is identified and bound through a local protocol stub before the buttons read
      // its value. The binding lasts for the workflow executor's lifetime.
      var protocol = new LocalProtocolStub(workflow.DataModel.Locks);
      rdModel.Identify(protocol.Identities);
      rdModel.Bind(workflow.WorkflowExecuterLifetime, protocol, "LocalProtocolStub.RenameOverloadsWindow");

      InitializeComponent();

      myYesRename.Checked = rdModel.RenameOverloads.Value;
      myNoRename.Checked = !rdModel.RenameOverloads.Value;
      // Only the yes button writes back. The two buttons share a container, so checking either one
      // fires this handler.
      myYesRename.CheckedChanged += (sender, args) => rdModel.RenameOverloads.Value = myYesRename.Checked; ;
    }

    private void InitializeComponent()
    {
      this.myYesRename = new System.Windows.Forms.RadioButton();
      this.myNoRename = new System.Windows.Forms.RadioButton();
      this.SuspendLayout();
      // 
      // myYesRename
      // 
      this.myYesRename.AutoSize = true;
      this.myYesRename.Location = new System.Drawing.Point(17, 12);
      this.myYesRename.Name = "myYesRename";
      this.myYesRename.Size = new System.Drawing.Size(114, 17);
      this.myYesRename.TabIndex = 0;
      this.myYesRename.TabStop = true;
      this.myYesRename.Text = "&Rename overloads";
      this.myYesRename.UseVisualStyleBackColor = true;
      // 
      // myNoRename
      // 
      this.myNoRename.AutoSize = true;
      this.myNoRename.Location = new System.Drawing.Point(17, 46);
      this.myNoRename.Name = "myNoRename";
      this.myNoRename.Size = new System.Drawing.Size(144, 17);
      this.myNoRename.TabIndex = 1;
      this.myNoRename.TabStop = true;
      this.myNoRename.Text = "&Do not rename overloads";
      this.myNoRename.UseVisualStyleBackColor = true;
      // 
      // RenameOverloadsWindow
      // 
      this.Controls.Add(this.myNoRename);
      this.Controls.Add(this.myYesRename);
      this.Name = "RenameOverloadsWindow";
      this.Size = new System.Drawing.Size(433, 76);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
