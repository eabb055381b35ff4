// Stand-in for the IDE's occurrence browsers
// (JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceBrowserDescriptor): a tree browser of the occurrences a
// search found. Plain: one section whose tree has a node per occurrence (occurrences that merge share one node when
// merging is on); a node shows its occurrence's text.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.BindableLinq.Collections;
using JetBrains.Application.UI.BindableLinq.Interfaces;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.TreeModels;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.ReSharper.Feature.Services.Tree.SectionsManagement;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  public abstract class OccurrenceBrowserDescriptor : TreeModelBrowserDescriptor
  {
    protected readonly ISolution mySolution;
    private readonly TreeSimpleModel myModel = new TreeSimpleModel();

    protected OccurrenceBrowserDescriptor(ISolution solution)
      : base(solution, Shell.Instance.TryGetComponent<IUIApplication>(), Shell.Instance.TryGetComponent<ITooltipManager>(),
        Shell.Instance.TryGetComponent<IWindowsHookManager>(), Shell.Instance.TryGetComponent<IActionManager>())
    {
      mySolution = solution;
      OccurrenceSections = new[] {new OccurrenceSection("Occurrences", myModel)};
      Presenter.Present<IOccurrence>((occurrence, item, node, state) => item.RichText = occurrence.DumpToString());
    }

    public bool MergeOccurrences { get; set; }
    public virtual bool IgnoreNodesSupported => false;
    public IEnumerable<OccurrenceSection> OccurrenceSections { get; }
      public override StructuredPresenter<TreeModelNode, IPresentableItem> Presenter { get; } = new StructuredPresenter<TreeModelNode, IPresentableItem>();

    /// <summary>The occurrences the browser lists (after merging).</summary>
    public IList<IOccurrence> Occurrences { get; } = new List<IOccurrence>();

    public void SetResults(ICollection<IOccurrence> items, string caption, bool mergeItems)
    {
      Occurrences.Clear();
      foreach (var item in items)
        if (!(MergeOccurrences && mergeItems && Occurrences.Any(shown => Equals(Merged(shown), Merged(item)))))
          Occurrences.Add(item);
    }

    public void RequestUpdate(UpdateKind kind, bool immediate, object selection)
    {
      using (myModel.UpdateCookie())
      {
        myModel.RootsUnsorted.Clear();
        foreach (var occurrence in Occurrences)
          myModel.RootsUnsorted.Add(new OccurrenceNode(myModel, occurrence));
      }
    }

    /// <summary>Plain: no node is ignored.</summary>
    public bool IsVisible(TreeModelNode node) => true;

    private static IOccurrence Merged(IOccurrence occurrence) => occurrence.GetMergeContext().Occurrence ?? occurrence;

    private sealed class OccurrenceNode : TreeModelNodeBase
    {
      public OccurrenceNode(TreeModel model, IOccurrence occurrence) : base(model, null, occurrence)
      {
      }

      public override IBindableCollection<TreeModelNode> ChildrenUnsorted { get; } = new FakeBindableList<TreeModelNode>();
    }
  }
}
