// Stand-in for the IDE platform's text controls (JetBrains.TextControl.TextControlManager): the editors shown now.
// Plain: the host adds and removes the editors it shows.
using JetBrains.DataFlow;

namespace JetBrains.TextControl
{
  public class TextControlManager : ITextControlManager
  {
    public ListEvents<ITextControl> TextControls { get; } = new ListEvents<ITextControl>(nameof(VisibleTextControls));

    public IReadonlyCollectionEvents<ITextControl> VisibleTextControls => TextControls;
  }
}
