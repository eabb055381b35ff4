// Stand-in for the IDE platform's text controls (JetBrains.TextControl: ITextControl, ITextControlManager): the
// editors open on documents, and the making of one.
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

    /// <summary>Makes an editor of the document in the parameters.</summary>
    ITextControl CreateTextControl(CreateWinFormsTextControlParams parameters);

    T CreateTextControl<T>(CreateWinFormsTextControlParams parameters) where T : class, ITextControl;
  }
}
