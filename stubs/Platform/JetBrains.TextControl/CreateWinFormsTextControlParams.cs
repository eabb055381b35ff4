// Stand-in for the IDE platform's text controls (JetBrains.TextControl.CreateWinFormsTextControlParams): what an editor
// is made of: its document, frame and highlighting; whether it is read-only and themed. Plain: it keeps them.
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DocumentModel;

namespace JetBrains.TextControl
{
  public class CreateWinFormsTextControlParams
  {
    public CreateWinFormsTextControlParams(IDocument document, WindowFrame frame, ISyntaxHighlighting syntaxHighlighting)
    {
      Document = document;
      Frame = frame;
      SyntaxHighlighting = syntaxHighlighting;
    }

    public IDocument Document { get; }
    public WindowFrame Frame { get; }
    public ISyntaxHighlighting SyntaxHighlighting { get; }
    public bool ReadOnly { get; set; }
    public bool DoNotTheme { get; set; }
  }
}
