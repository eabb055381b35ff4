// Stand-in for the IDE platform's editors (JetBrains.TextControl.TextControlsManagement.TextControlManager): the
// editors open and the one of the current frame. Plain: a property that keeps what it is given.
using JetBrains.DataFlow;

namespace JetBrains.TextControl.TextControlsManagement
{
  public class TextControlManager
  {
    public IProperty<ITextControl> CurrentFrameTextControl { get; } = new Property<ITextControl>("TextControlManager.CurrentFrameTextControl");
  }
}
