// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.ProblemNodePresentation): how a
// problem node is shown in the pull tool: checked (its chosen fix applies) or not, highlighted, in error, with an added
// text and the nodes the fix leads to as children. Plain: checking sets the presentation, which a subclass fills; the
// properties raise their change.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using JetBrains.UI.RichText;

namespace JetBrains.ReSharper.Refactorings.Common
{
  public class ProblemNodePresentation : INotifyPropertyChanged
  {
    protected bool myChecked;
    private bool myIsSelected;
    private bool myIsHighlighted;
    private bool myHasError;
    private bool myEnabled = true;
    private RichText myAdditionalText = "";

    public ProblemNodePresentation(ProblemNode owner)
    {
      ProblemNode = owner;
    }

    public ProblemNode ProblemNode { get; }
    public FixPresentation FixPresenter { get; set; }
    public IEnumerable<object> Children { get; } = new ObservableCollection<object>();

    public bool IsChecked
    {
      get => myChecked;
      set
      {
        if (myChecked == value) return;
        myChecked = value;
        SetPresentation();
        OnPropertyChanged(nameof(IsChecked));
      }
    }

    public bool IsSelected { get => myIsSelected; set => Set(ref myIsSelected, value, nameof(IsSelected)); }
    public bool IsHiglighted { get => myIsHighlighted; set => Set(ref myIsHighlighted, value, nameof(IsHiglighted)); }
    public bool HasError { get => myHasError; set => Set(ref myHasError, value, nameof(HasError)); }
    public bool Enabled { get => myEnabled; set => Set(ref myEnabled, value, nameof(Enabled)); }
    public RichText AdditionalText { get => myAdditionalText; set => Set(ref myAdditionalText, value, nameof(AdditionalText)); }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void SetPresentation()
    {
    }

    public virtual void ResetPresentation()
    {
    }

    protected virtual void DropPresentation()
    {
    }

    /// <summary>The nodes that the chosen fix leads to.</summary>
    protected ObservableCollection<object> ExecuteFix() =>
      FixPresenter == null ? null : new ObservableCollection<object>(FixPresenter.Node.Result);

    protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private void Set<T>(ref T field, T value, string name)
    {
      if (Equals(field, value)) return;
      field = value;
      OnPropertyChanged(name);
    }
  }
}
