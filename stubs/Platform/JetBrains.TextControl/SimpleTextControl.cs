// Stand-in for the IDE platform's text controls (an editor on a document, JetBrains.TextControl): plain: a document, a
// caret and a lifetime, over a WinForms control that draws nothing; typing puts text at the caret, as the editor's
// typing handler does; an edit before or at the caret moves it along. Screen positions are not laid out (one pixel a
// character, one line 16 pixels).
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.dataStructures.TypedIntrinsics;

namespace JetBrains.TextControl
{
  public class SimpleTextControl : ITextControl, ITextControlCaret, ITextControlWindow, ITextControlCoords, IDisposable
  {
    private readonly LifetimeDefinition myLifetimeDefinition;
    private int myCaret;

    public SimpleTextControl(Lifetime lifetime, IDocument document, IThreading threading)
    {
      myLifetimeDefinition = lifetime.CreateNested();
      myLifetimeDefinition.Id = "TextControl " + document.Moniker;
      Document = document;
      Frame = new WindowFrame(threading);
      Document.DocumentChanged += (sender, args) =>
      {
        if (myCaret >= args.StartOffset + args.OldLength) myCaret += args.NewLength - args.OldLength;
        else if (myCaret > args.StartOffset) myCaret = args.StartOffset + args.NewLength;
      };
    }

    public IDocument Document { get; }
    public Lifetime Lifetime => myLifetimeDefinition.Lifetime;
    public bool IsDisposed => !myLifetimeDefinition.IsAlive;
    public event EventHandler BeforeDispose;
    public ITextControlCaret Caret => this;
    public ITextControlWindow Window => this;
    public ITextControlCoords Coords => this;
    private Control myContentControl;

    /// <summary>Made when first asked for.</summary>
    public Control ContentControl => myContentControl ?? (myContentControl = new Control());
    public ITextControlPopupWindowContextFactory PopupWindowContextFactory { get; set; }
    public WindowFrame Frame { get; }
    public IProperty<bool> IsFocused { get; } = new Property<bool>("TextControl.IsFocused");

    public int Offset() => myCaret;

    public void MoveTo(int offset) => myCaret = Math.Max(0, Math.Min(offset, Document.GetTextLength()));

    /// <summary>Puts each character at the caret and moves the caret after it.</summary>
    public void Type(string text)
    {
      foreach (var c in text)
        Document.ReplaceText(new TextRange(myCaret, myCaret), c.ToString());
    }

    public TextControlPosition FromScreen(Point point)
    {
      var coords = Document.GetLineStartOffset((Int32<DocLine>) Math.Max(0, point.Y / 16));
      return FromDocOffset(Math.Min(coords + Math.Max(0, point.X), Document.GetTextLength()));
    }

    public TextControlPosition FromDocOffset(int offset)
    {
      var coords = Document.GetCoordsByOffset(offset);
      return new TextControlPosition(offset, new Rectangle((int) coords.Column, (int) coords.Line * 16, 1, 16));
    }

    public void Dispose()
    {
      if (IsDisposed) return;
      BeforeDispose?.Invoke(this, EventArgs.Empty);
      myLifetimeDefinition.Terminate();
    }

    public override string ToString() => Document.GetText();
  }
}
