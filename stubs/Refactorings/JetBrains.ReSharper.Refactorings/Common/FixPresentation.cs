// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.FixPresentation): how a fix is
// shown in the pull tool: its text, the text of its choice, whether it is chosen, and the problem node it fixes. Plain:
// choosing it makes it the problem node's fix.
using System.ComponentModel;
using JetBrains.UI.RichText;

namespace JetBrains.ReSharper.Refactorings.Common
{
  public class FixPresentation : INotifyPropertyChanged
  {
    private bool myIsChecked;

    public FixPresentation(FixNode node, ProblemNodePresentation callPresentation)
    {
      Node = node;
      CallPresentation = callPresentation;
    }

    public FixNode Node { get; }
    public ProblemNodePresentation CallPresentation { get; }
    public RichText Text { get; protected set; } = "";
    public RichText SelectedText { get; protected set; } = "";

    public bool IsChecked
    {
      get => myIsChecked;
      set
      {
        if (myIsChecked == value) return;
        myIsChecked = value;
        if (value) CallPresentation.FixPresenter = this;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
