// Stand-in for the IDE platform's window branding (JetBrains.Application.UI.Components.IWindowBranding,
// WindowBranding): the product's caption and icon on its windows. Plain: the caption is the product name after the
// title; the icon is left as it is.
using System.Windows.Forms;

namespace JetBrains.Application.UI.Components
{
  public interface IWindowBranding
  {
    string MakeWindowCaption(string title);
    void SetIcon(Form form);
  }

  public class WindowBranding : IWindowBranding
  {
    public string ProductName { get; set; } = "Developer tools";

    public string MakeWindowCaption(string title) => string.IsNullOrEmpty(title) ? ProductName : title + " - " + ProductName;

    public void SetIcon(Form form)
    {
    }
  }
}
