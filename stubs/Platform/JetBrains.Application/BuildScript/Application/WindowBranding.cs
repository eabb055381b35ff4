// Stand-in for the IDE platform's branding (IWindowBranding's implementation): plain: the form keeps its own icon; the
// help topic is recorded in the form's tag.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Help;
using JetBrains.DataFlow;

namespace JetBrains.Application.BuildScript.Application
{
  public class WindowBranding : IWindowBranding
  {
    public IProperty<Icon> WindowIcon { get; } = new Property<Icon>("WindowBranding.WindowIcon", SystemIcons.Application);

    public void SetIconAndHelp(Form form, HelpSystem helpSystem, string helpTopic) => form.Tag = helpTopic;
  }
}
