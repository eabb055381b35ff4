// Stand-in for the IDE back end's document operations (JetBrains.ReSharper.Host.Features.Documents
// .HostDocumentOperationsImpl): the front end edits documents with LF separators and tells the back end which
// separators each file had on disk. Plain: the host sets them per document; a document it didn't set is LF.
using System.Collections.Generic;
using JetBrains.DocumentModel;
using JetBrains.Util.Text;

namespace JetBrains.ReSharper.Host.Features.Documents
{
  public class HostDocumentOperationsImpl
  {
    private readonly Dictionary<IDocument, LineEnding> myOriginalLineEndings = new Dictionary<IDocument, LineEnding>();

    public void SetOriginalLineEndings(IDocument document, LineEnding lineEnding)
    {
      lock (myOriginalLineEndings) myOriginalLineEndings[document] = lineEnding;
    }

    public LineEnding GetOriginalLineEndings(IDocument document)
    {
      lock (myOriginalLineEndings)
        return myOriginalLineEndings.TryGetValue(document, out var lineEnding) ? lineEnding : LineEnding.Lf;
    }
  }
}
