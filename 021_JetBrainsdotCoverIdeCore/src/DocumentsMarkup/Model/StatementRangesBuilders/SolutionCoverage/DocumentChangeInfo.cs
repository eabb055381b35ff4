/*
 * Holds one recorded text edit: the range it replaced, the length and emptiness of the new text,
 * and the document stamp after the edit.
 */
using JetBrains.DocumentModel;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.StatementRangesBuilders.SolutionCoverage
{
  public class DocumentChangeInfo
  {
    /// <summary>
    /// This range is in the coordinates of the document before the edit.
    /// </summary>
    public TextRange OldRange { get; }
    public int NewRangeLength { get; }
    public bool NewTextIsEmpty { get; }
    public int NewModificationStamp { get; }
    
    public DocumentChangeInfo(TextRange oldRange, int newRangeLength, bool newTextIsEmpty, int newModificationStamp)
    {
      OldRange = oldRange;
      NewRangeLength = newRangeLength;
      NewTextIsEmpty = newTextIsEmpty;
      NewModificationStamp = newModificationStamp;
    }
  }
}
