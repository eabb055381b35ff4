// Stand-in for the maker's text library (JetBrains.Text.IBuffer, StringBuffer): the text of a document, a text buffer
// a lexer reads.
namespace JetBrains.Text
{
  public sealed class StringBuffer : IBuffer
  {
    private readonly string myText;

    public StringBuffer(string text)
    {
      myText = text ?? "";
    }

    public int Length => myText.Length;

    public string Text => myText;

    public string GetText() => myText;

    public override string ToString() => myText;
  }
}
