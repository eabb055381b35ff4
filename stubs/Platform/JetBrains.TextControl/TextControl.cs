// Stand-in for the IDE platform's text controls (JetBrains.TextControl: ITextControl, ITextControlManager): the
// editors open on documents.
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
  }

  public interface ITextControlManager
  {
    IReadonlyCollectionEvents<ITextControl> VisibleTextControls { get; }
  }

  public static class TextControlManagerEx
  {
    /// <summary>An editor on the document; the stand-in opens none.</summary>
    public static ITextControl CreateSimpleTextControl(this ITextControlManager manager, IDocument document) => null;
  }
}
