// Stand-in for the IDE's occurrence browsers (JetBrains.ReSharper.Feature.Services.Tree.OccurrenceBrowserDescriptor):
// a tree browser of the occurrences a search found. Plain: one section whose tree has a node per occurrence
// (occurrences that merge share one node when merging is on); a node shows its occurrence's text.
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
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Tree.SectionsManagement;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.Feature.Services.Tree
{
  public abstract class OccurrenceBrowserDescriptor : TreeModelBrowserDescriptor
  {
    private readonly TreeSimpleModel myModel = new TreeSimpleModel();

    protected OccurrenceBrowserDescriptor(ISolution solution)
      : base(solution, Shell.Instance.TryGetComponent<IUIApplication>(), Shell.Instance.TryGetComponent<ITooltipManager>(),
        Shell.Instance.TryGetComponent<IWindowsHookManager>(), Shell.Instance.TryGetComponent<IActionManager>())
    {
      OccurrenceSections.Add(new OccurrenceSection("Occurrences", myModel));
      Presenter.Present<IOccurrence>((occurrence, item, node, state) => item.RichText = occurrence.DumpToString());
    }

    public bool MergeOccurrences { get; set; }
    public virtual bool IgnoreNodesSupported => false;
    public IList<OccurrenceSection> OccurrenceSections { get; } = new List<OccurrenceSection>();

    /// <summary>Presents each node by its occurrence (the host's presenters are not rebuilt).</summary>
    public override StructuredPresenter<TreeModelNode, IPresentableItem> Presenter { get; } = new StructuredPresenter<TreeModelNode, IPresentableItem>();

    /// <summary>The occurrences the browser lists (after merging).</summary>
    public IList<IOccurrence> Occurrences { get; } = new List<IOccurrence>();

    /// <summary>Lists the occurrences and shows them at once.</summary>
    public void SetResults(ICollection<IOccurrence> occurrences)
    {
      SetResults(occurrences, null, false);
      RequestUpdate(UpdateKind.All, true, null);
    }

    public void SetResults(ICollection<IOccurrence> items, string caption, bool mergeItems)
    {
      Occurrences.Clear();
      foreach (var item in items)
        if (!(MergeOccurrences && mergeItems && Occurrences.Any(shown => Equals(Merged(shown), Merged(item)))))
          Occurrences.Add(item);
    }

    /// <summary>Puts a node for each listed occurrence into the section's tree.</summary>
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
