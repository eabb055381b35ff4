// Stand-in for the maker's text library (JetBrains.Text.StringBuffer): a text buffer a lexer reads.
namespace JetBrains.Text
{
  public class StringBuffer
  {
    public StringBuffer(string text)
    {
      Text = text ?? "";
    }

    public string Text { get; }

    public override string ToString() => Text;
  }
}
