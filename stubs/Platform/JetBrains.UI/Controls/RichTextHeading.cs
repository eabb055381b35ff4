// Stand-in for the IDE platform's controls (JetBrains.UI.Controls.RichTextHeading): a dialog's heading: a bold title
// over a body text. Plain: two labels.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;

namespace JetBrains.UI.Controls
{
  public class RichTextHeading : Panel
  {
    private readonly Label myTitle = new Label {AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(5, 5, 5, 2)};
    private readonly Label myBody = new Label {AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(15, 2, 5, 5)};

    public RichTextHeading(IUIApplication environment)
    {
      myTitle.Font = new Font(myTitle.Font, FontStyle.Bold);
      Dock = DockStyle.Top;
      AutoSize = true;
      Controls.Add(myBody);
      Controls.Add(myTitle);
    }

    public string Title
    {
      get => myTitle.Text;
      set => myTitle.Text = value;
    }

    public string Body
    {
      get => myBody.Text;
      set => myBody.Text = value;
    }
  }
}
