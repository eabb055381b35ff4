// Stand-in for the maker's text utilities (JetBrains.Util.Text.LineEnding): the line separator a file uses.
namespace JetBrains.Util.Text
{
  public enum LineEnding
  {
    Unknown,
    Lf,
    CrLf,
    Cr
  }
}
