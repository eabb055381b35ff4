// Stand-in for the IDE platform's branding (JetBrains.Application.BuildScript.Application.IWindowBranding): the
// product's window icon and caption, and the icon and help topic of a dialog.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Help;
using JetBrains.DataFlow;

namespace JetBrains.Application.BuildScript.Application
{
  public interface IWindowBranding
  {
    IProperty<Icon> WindowIcon { get; }

    void SetIconAndHelp(Form form, HelpSystem helpSystem, string helpTopic);

    /// <summary>The caption of a window with the title.</summary>
    string MakeWindowCaption(string title);

    void SetIcon(Form form);
  }
}
