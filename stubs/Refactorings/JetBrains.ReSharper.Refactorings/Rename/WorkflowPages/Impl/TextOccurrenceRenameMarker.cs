// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.Rename.WorkflowPages.Impl.TextOccurrenceRenameMarker): a textual occurrence of a
// renamed name that a rename may change too, included or not. Plain: it keeps what it is given.
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.Rename.WorkflowPages.Impl
{
  public class TextOccurrenceRenameMarker
  {
    public TextOccurrenceRenameMarker(string text, TextRange range)
    {
      Text = text;
      Range = range;
    }

    public string Text { get; }
    public TextRange Range { get; }

    public bool Included { get; set; } = true;

    public override string ToString() => Text;
  }
}
