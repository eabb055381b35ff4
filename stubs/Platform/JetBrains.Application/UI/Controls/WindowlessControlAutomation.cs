// Stand-in for the IDE platform's UI model (JetBrains.Application.UI.Controls.WindowlessControlAutomation): a control
// described by data, here a text. Plain: it keeps the text.
namespace JetBrains.Application.UI.Controls
{
  public class WindowlessControlAutomation
  {
    private WindowlessControlAutomation(string text)
    {
      Text = text;
    }

    public string Text { get; }

    public static WindowlessControlAutomation Create(string text) => new WindowlessControlAutomation(text);

    public override string ToString() => Text;
  }
}
