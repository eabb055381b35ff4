// Stand-in for the IDE platform's document model (JetBrains.DocumentModel.DocumentOffset): a position in a document.
namespace JetBrains.DocumentModel
{
  public struct DocumentOffset
  {
    public DocumentOffset(IDocument document, int offset)
    {
      Document = document;
      Offset = offset;
    }

    public IDocument Document { get; }
    public int Offset { get; }
  }
}
