// Stand-in for the IDE platform's editors (JetBrains.TextControl.CreateInPlaceTextControlParams): how an editor
// embedded in a view is made: its document, the frame it is hosted in, and what it shows. Plain: a data object.
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;

namespace JetBrains.TextControl
{
  public class CreateInPlaceTextControlParams
  {
    public CreateInPlaceTextControlParams(Lifetime lifetime, IDocument document, WindowFrame frame)
    {
      Lifetime = lifetime;
      Document = document;
      Frame = frame;
    }

    public Lifetime Lifetime { get; }
    public IDocument Document { get; }
    public WindowFrame Frame { get; }
    public bool ReadOnly { get; set; }
    public bool ShowLineNumbers { get; set; } = true;
    public bool ShowWhiteSpaces { get; set; }
    public bool ZoomControl { get; set; } = true;
    public bool ShowCaretPositionOnVerticalScrollBar { get; set; } = true;
    public bool HighlightCurrentLine { get; set; } = true;
    public TextControlPreferences Preferences { get; } = new TextControlPreferences();
  }
}
