// Stand-in for the IDE platform's text controls (JetBrains.TextControl.ITextControlCaret): the caret of an editor.
namespace JetBrains.TextControl
{
  public interface ITextControlCaret
  {
    /// <summary>The caret's offset in the document.</summary>
    int Offset();

    void MoveTo(int offset);
  }
}
