// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.ContextTracker):
// follows the prefix a lookup completes: the text from the range's start to the caret. It moves with edits before its
// start and tells of every edit of the document; the context ends when the caret leaves it or the prefix gets a
// character that is no part of an identifier.
using System;
using System.Linq;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.TextControl;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public class ContextTracker : IDisposable
  {
    private readonly ITextControl myTextControl;
    private readonly ILookupWindowManager myLookupWindowManager;
    private int myStart;
    private bool myIsDisposed;

    public ContextTracker(ITextControl textControl, TextRange textRange, ISolution solution, ILookupWindowManager lookupWindowManager,
      bool initialPrefixIsShortest, bool disallowChangesAfterInitialOffset)
    {
      myTextControl = textControl;
      myLookupWindowManager = lookupWindowManager;
      myStart = textRange.StartOffset;
      myTextControl.Document.DocumentChanged += OnDocumentChanged;
    }

    public event EventHandler ContextChanged;

    public bool IsValid
    {
      get
      {
        if (myIsDisposed || myStart < 0) return false;
        var caret = myTextControl.Caret.Offset();
        return caret >= myStart && caret <= myTextControl.Document.GetTextLength();
      }
    }

    public LookupItemAcceptanceContext? GetItemAcceptanceContext()
    {
      if (!IsValid) return null;
      var text = myTextControl.Document.GetText();
      var caret = myTextControl.Caret.Offset();
      var prefix = text.Substring(myStart, caret - myStart);
      if (!prefix.All(IsIdentifierChar)) return null;
      var end = caret;
      while (end < text.Length && IsIdentifierChar(text[end])) end++;
      return new LookupItemAcceptanceContext(prefix, new TextRange(myStart, caret), new TextRange(myStart, end));
    }

    private static bool IsIdentifierChar(char c) => char.IsLetterOrDigit(c) || c == '_';

    private void OnDocumentChanged(object sender, DocumentChangeEventArgs args)
    {
      if (args.StartOffset < myStart)
        myStart = args.StartOffset + args.OldLength <= myStart ? myStart + args.NewLength - args.OldLength : -1;
      ContextChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
      if (myIsDisposed) return;
      myIsDisposed = true;
      myTextControl.Document.DocumentChanged -= OnDocumentChanged;
    }
  }
}
