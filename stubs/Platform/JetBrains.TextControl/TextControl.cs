// Stand-in for the IDE platform's text controls (JetBrains.TextControl: ITextControl, ITextControlManager): the
// editors open on documents, with a caret, a window and popups, and the making of one.
using System;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;

namespace JetBrains.TextControl
{
  public interface ITextControl
  {
    IDocument Document { get; }

    /// <summary>Ends when the editor closes.</summary>
    Lifetime Lifetime { get; }

    bool IsDisposed { get; }

    /// <summary>Raised when the editor is about to close.</summary>
    event EventHandler BeforeDispose;

    ITextControlCaret Caret { get; }

    ITextControlWindow Window { get; }

    ITextControlCoords Coords { get; }

    /// <summary>The control the text is drawn in.</summary>
    Control ContentControl { get; }

    ITextControlPopupWindowContextFactory PopupWindowContextFactory { get; }
  }

  public interface ITextControlManager
  {
    IReadonlyCollectionEvents<ITextControl> VisibleTextControls { get; }

    T CreateTextControl<T>(CreateInPlaceTextControlParams parameters) where T : class, ITextControl;

    /// <summary>Makes an editor of the document in the parameters.</summary>
    ITextControl CreateTextControl(CreateWinFormsTextControlParams parameters);

    T CreateTextControl<T>(CreateWinFormsTextControlParams parameters) where T : class, ITextControl;
  }

  public static class TextControlManagerEx
  {
    /// <summary>An editor on the document, a SimpleTextControl.</summary>
    public static ITextControl CreateSimpleTextControl(this ITextControlManager manager, IDocument document) =>
      new SimpleTextControl(Lifetime.Eternal, document, new JetBrains.Application.Threading.ShellThreading());

    /// <summary>The text control manager among the container's components.</summary>
    public static ITextControlManager TextControlManager(this JetBrains.Application.Components.IComponentContainer container) =>
      container.GetComponent<ITextControlManager>();
  }
}
