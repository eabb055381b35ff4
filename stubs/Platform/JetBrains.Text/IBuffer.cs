// Stand-in for the maker's text library (JetBrains.Text.IBuffer, StringBuffer): the text of a document.
namespace JetBrains.Text
{
  public interface IBuffer
  {
    int Length { get; }

    string GetText();
  }
}
