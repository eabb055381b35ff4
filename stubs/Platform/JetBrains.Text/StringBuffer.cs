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
    public int Length => Text.Length;
    public char this[int index] => Text[index];

    public string GetText(int start, int length) => Text.Substring(start, length);

    public override string ToString() => Text;
  }
}
