// Stand-in for the IDE platform's editors (JetBrains.TextControl.TextControlsManagement.TextControlManager): the
// editors shown now, the one of the current frame and the one focused last. Plain: the host adds and removes the
// editors it shows; the properties keep what they are given; an editor made in place is a SimpleTextControl on the
// document, a WinForms one a TextControlImpl.
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.TextControl.TextControlsManagement
{
  public class TextControlManager : ITextControlManager
  {
    public ListEvents<ITextControl> TextControls { get; } = new ListEvents<ITextControl>(nameof(VisibleTextControls));

    public IReadonlyCollectionEvents<ITextControl> VisibleTextControls => TextControls;

    public IProperty<ITextControl> CurrentFrameTextControl { get; } = new Property<ITextControl>("TextControlManager.CurrentFrameTextControl");

    /// <summary>The editor that had the focus last; none until the host sets it.</summary>
    public IProperty<ITextControl> LastFocusedTextControl { get; } =
      new Property<ITextControl>(Lifetime.Eternal, "LastFocusedTextControl", null);

    public T CreateTextControl<T>(CreateInPlaceTextControlParams parameters) where T : class, ITextControl =>
      new SimpleTextControl(parameters.Lifetime, parameters.Document, parameters.Frame?.Threading ?? new ShellThreading()) as T;

    public ITextControl CreateTextControl(CreateWinFormsTextControlParams parameters) => new WinFormsImpl.TextControlImpl(parameters);

    public T CreateTextControl<T>(CreateWinFormsTextControlParams parameters) where T : class, ITextControl =>
      CreateTextControl(parameters) as T;
  }
}
