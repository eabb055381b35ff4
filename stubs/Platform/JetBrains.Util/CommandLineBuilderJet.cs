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

    /// <summary>Appends the parameter, in double quotes (with inner quotes escaped) when it is empty or holds a space,
    /// a tab or a quote.</summary>
    public CommandLineBuilderJet AppendParameterWithQuoting(string parameter)
    {
      var quote = string.IsNullOrEmpty(parameter) || parameter.IndexOfAny(new[] {' ', '\t', '"'}) >= 0;
      if (myText.Length > 0) myText.Append(' ');
      myText.Append(quote ? "\"" + (parameter ?? "").Replace("\"", "\\\"") + "\"" : parameter);
      return this;
    }

    public override string ToString() => myText.ToString();
  }
}
