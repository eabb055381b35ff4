// Stand-in for the IDE platform's document model (JetBrains.DocumentModel.Impl.DocumentImpl): a text in memory whose
// edits raise a signal before and after they are made, and the document's DocumentChanged event after; each edit grows
// the modification stamp.
using System;
using JetBrains.DataFlow;
using JetBrains.Text;
using JetBrains.Util;
using JetBrains.Util.dataStructures.TypedIntrinsics;

namespace JetBrains.DocumentModel.Impl
{
  /// <summary>
  /// The text lives in one string, and reads and edits of it go through a single lock. Line and
  /// column lookups copy the text and scan it for '\n' from the start each time, so a line number
  /// past the last line yields offset 0 rather than an error.
  /// </summary>
  public class DocumentImpl : IDocument
  {
    private readonly object myLock = new object();
    private string myText;
    private EventHandler<DocumentChangeEventArgs> myChanged;

    public DocumentImpl(string moniker, string text)
    {
      Moniker = moniker;
      myText = text;
    }

    public string Moniker { get; }

    public int LastModificationStamp { get; private set; }

    public IBuffer Buffer
    {
      get { lock (myLock) return new StringBuffer(myText); }
    }

    public Signal<DocumentChange> BeforeDocumentChanged { get; } = new Signal<DocumentChange>("DocumentImpl.BeforeDocumentChanged");

    public Signal<DocumentChange> DocumentChanged { get; } = new Signal<DocumentChange>("DocumentImpl.DocumentChanged");

    event EventHandler<DocumentChangeEventArgs> IDocument.DocumentChanged
    {
      add { lock (myLock) myChanged += value; }
      remove { lock (myLock) myChanged -= value; }
    }

    public string GetText()
    {
      lock (myLock) return myText;
    }

    public int GetTextLength() => Buffer.Length;

    public int GetLineStartOffset(Int32<DocLine> line)
    {
      var text = Buffer.GetText();
      var offset = 0;
      for (var i = 0; i < (int) line; i++)
        offset = text.IndexOf('\n', offset) + 1;
      return offset;
    }

    public DocumentCoords GetCoordsByOffset(int offset)
    {
      var text = Buffer.GetText();
      int line = 0, lineStart = 0;
      for (var i = 0; i < offset && i < text.Length; i++)
        if (text[i] == '\n')
        {
          line++;
          lineStart = i + 1;
        }
      return new DocumentCoords((Int32<DocLine>) line, (Int32<DocColumn>) (offset - lineStart));
    }

    public void ReplaceText(TextRange range, string text)
    {
      var change = new DocumentChange(this, range, text, LastModificationStamp, LastModificationStamp + 1);
      BeforeDocumentChanged.Fire(change);
      lock (myLock)
      {
        myText = myText.Substring(0, range.StartOffset) + text + myText.Substring(range.EndOffset);
        LastModificationStamp++;
      }
      DocumentChanged.Fire(change);
      myChanged?.Invoke(this, new DocumentChangeEventArgs(range.StartOffset, range.Length, text.Length));
    }

    public void InsertText(int offset, string text) => ReplaceText(new TextRange(offset, offset), text);

    public override string ToString() => Moniker;
  }
}
