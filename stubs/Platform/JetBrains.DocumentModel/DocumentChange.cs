// Stand-in for the IDE platform's document model (JetBrains.DocumentModel.DocumentChange): one edit of a document,
// the text of the old range replaced by the new text.
using JetBrains.Util;

namespace JetBrains.DocumentModel
{
  public class DocumentChange
  {
    public DocumentChange(IDocument document, TextRange oldExtent, string newText, int oldModificationStamp, int newModificationStamp)
    {
      Document = document;
      OldExtent = oldExtent;
      NewText = newText;
      OldModificationStamp = oldModificationStamp;
      NewModificationStamp = newModificationStamp;
    }

    public IDocument Document { get; }
    public TextRange OldExtent { get; }
    public string NewText { get; }
    public int NewLength => NewText.Length;
    public int OldModificationStamp { get; }
    public int NewModificationStamp { get; }
  }
}
