// Stand-in for the maker's text utilities (JetBrains.Util.Text.LineEndings): text with every line separator
// (CR LF, CR or LF) written as the one given; an unknown one leaves the text as it is.
using System.Text.RegularExpressions;
using JetBrains.Text;

namespace JetBrains.Util.Text
{
  public static class LineEndings
  {
    private static readonly Regex ourSeparator = new Regex("\r\n|\r|\n");

    public static string GetPresentation(this LineEnding lineEnding) =>
      lineEnding == LineEnding.CrLf ? "\r\n" : lineEnding == LineEnding.Cr ? "\r" : lineEnding == LineEnding.Lf ? "\n" : null;

    public static string UnifyLineSeparators(IBuffer buffer, LineEnding lineEnding)
    {
      var text = buffer.GetText();
      var separator = lineEnding.GetPresentation();
      return separator == null ? text : ourSeparator.Replace(text, separator);
    }
  }
}
