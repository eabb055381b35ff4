// Stand-in for the IDE platform's branding (IWindowBranding's implementation): plain: the form keeps its own icon; the
// help topic is recorded in the form's tag; a caption is the product name after the title.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Help;
using JetBrains.DataFlow;

namespace JetBrains.Application.BuildScript.Application
{
  public class WindowBranding : IWindowBranding
  {
    public IProperty<Icon> WindowIcon { get; } = new Property<Icon>("WindowBranding.WindowIcon", SystemIcons.Application);

    public string ProductName { get; set; } = "Developer tools";

    public void SetIconAndHelp(Form form, HelpSystem helpSystem, string helpTopic) => form.Tag = helpTopic;

    public string MakeWindowCaption(string title) => string.IsNullOrEmpty(title) ? ProductName : title + " - " + ProductName;

    public void SetIcon(Form form)
    {
    }
  }
}
