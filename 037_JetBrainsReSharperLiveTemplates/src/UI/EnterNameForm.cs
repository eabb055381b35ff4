using System.Drawing;
using System.Windows.Forms;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.LiveTemplates.UI
{
  /// <summary>
  /// Asks for the name of what a template creates (a file) in a project folder. Its callers check the name.
  /// </summary>
  public class EnterNameForm : Form
  {
    private readonly TextBox myName;

    public EnterNameForm(Template template, IProjectFolder folder)
    {
      Text = "New " + template.Description;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MinimizeBox = MaximizeBox = ShowInTaskbar = false;
      ClientSize = new Size(320, 86);
      var label = new Label { Text = folder == null ? "&Name:" : "&Name (in " + folder.Name + "):", Location = new Point(8, 8), AutoSize = true };
      myName = new TextBox { Name = "EntityName", Location = new Point(8, 28), Width = 304 };
      var ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 56) };
      var cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 56) };
      Controls.AddRange(new Control[] { label, myName, ok, cancel });
      AcceptButton = ok;
      CancelButton = cancel;
    }

    public string EntityName
    {
      get => myName.Text;
      set => myName.Text = value;
    }
  }
}
