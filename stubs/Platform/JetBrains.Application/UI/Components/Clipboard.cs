// Stand-in for the IDE platform's clipboard component (JetBrains.Application.UI.Components.Clipboard). Plain: it
// keeps the text last set, for a caller to read.
namespace JetBrains.Application.UI.Components
{
  public class Clipboard
  {
    public string Text { get; private set; }

    public void SetText(string text) => Text = text;
  }
}
