// Stand-in for the maker's utility library (JetBrains.Util.CommandLineBuilderJet): builds a command line
// from switches, separated by single spaces.
using System.Text;

namespace JetBrains.Util
{
  public class CommandLineBuilderJet
  {
    private readonly StringBuilder myText = new StringBuilder();

    /// <summary>Appends the switch text as it is; an empty switch adds nothing.</summary>
    public CommandLineBuilderJet AppendSwitch(string switchText)
    {
      if (string.IsNullOrEmpty(switchText)) return this;
      if (myText.Length > 0) myText.Append(' ');
      myText.Append(switchText);
      return this;
    }

    public override string ToString() => myText.ToString();
  }
}
