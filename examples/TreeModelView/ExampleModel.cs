/*
 * Builds a small in-memory tree and the pieces that show it in a tree view. ExampleModel.Add
 * creates ExampleNode objects and links each one either into the roots or into its parent's Items,
 * and Remove unlinks a node by the same rule. ExampleDescriptor tells a browser how to handle that
 * model: each string data value is drawn as rich text, quick search matches a case-insensitive
 * substring, and export is handed to TreeModelViewExport. ExampleView can feed characters through
 * OnKeyPress as if they were typed, and it exposes the single QuickSearchBox among its child
 * controls.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.BindableLinq.Collections;
using JetBrains.Application.UI.BindableLinq.Interfaces;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.Tooltips;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Psi.Features.UI.DevExpressTreeView;

namespace TreeModelViewExample
{
  /// <summary>A tree model of the example's own: nodes whose data values are their names.</summary>
  public class ExampleModel : TreeSimpleModel
  {
    /// <summary>
    /// A null parent makes the node a root; any other parent gets the node at the end of its Items,
    /// which is the list it reports as its children. The node receives its parent in the
    /// constructor before it is linked, so Add never sets Parent itself.
    /// </summary>
    public ExampleNode Add(ExampleNode parent, string name)
    {
      var node = new ExampleNode(this, parent, name);
      if (parent == null) RootsUnsorted.Add(node);
      else parent.Items.Add(node);
      return node;
    }

    /// <summary>
    /// Uses the same rule as Add: a parentless node leaves the roots, and any other node leaves its
    /// parent's Items. For that the parent must be an ExampleNode, or the cast throws. The removed
    /// node keeps its own children.
    /// </summary>
    public void Remove(ExampleNode node)
    {
      if (node.Parent == null) RootsUnsorted.Remove(node);
      else ((ExampleNode) node.Parent).Items.Remove(node);
    }
  }

  public class ExampleNode : TreeModelNodeBase
  {
    public ExampleNode(TreeModel model, TreeModelNode parent, string name) : base(model, parent, name) { }
    /// <summary>
    /// Add and Remove edit this list, and ChildrenUnsorted returns the same list, so the tree reads
    /// children from the very list that is edited.
    /// </summary>
    public FakeBindableList<TreeModelNode> Items { get; } = new FakeBindableList<TreeModelNode>();
    public override IBindableCollection<TreeModelNode> ChildrenUnsorted => Items;
  }

  /// <summary>
  /// The descriptor a plug-in would write for the model: it presents a name as the node's text, searches names
  /// without regard to case, selects several nodes, and exports the view it is shown in.
  /// </summary>
  public class ExampleDescriptor : TreeModelBrowserDescriptor, IExportableDescriptor
  {
    private readonly TreeModel myModel;
    private readonly StructuredPresenter<TreeModelNode, IPresentableItem> myPresenter = new StructuredPresenter<TreeModelNode, IPresentableItem>();

    public ExampleDescriptor(TreeModel model, IUIApplication environment, ITooltipManager tooltipManager, IWindowsHookManager hookManager,
      IActionManager actionManager)
      : base(null, environment, tooltipManager, hookManager, actionManager)
    {
      myModel = model;
      // Registers how to draw nodes whose data value is a string: the string becomes the item's
      // rich text. No rule is registered here for data values of other types.
      myPresenter.Present<string>((value, item, node, state) => item.RichText = value);
    }

    public override TreeModel Model => myModel;
    public override StructuredPresenter<TreeModelNode, IPresentableItem> Presenter => myPresenter;
    public override bool SupportMultiSelection => true;
    public override bool QuickSearchSupported => true;
    public override bool GuardActions => false;

    /// <summary>
    /// Matches a case-insensitive substring of the data value's text, so "lee" matches "Leeks" and
    /// not "Carrots". An empty search text matches every node, because IndexOf returns 0 for it.
    /// </summary>
    public override bool QuickSearchMatches(TreeModelNode modelNode, string quickSearchText) =>
      modelNode.DataValue.ToString().IndexOf(quickSearchText, System.StringComparison.OrdinalIgnoreCase) >= 0;

    public void ExportTreeView(TreeModelView modelView, JetBrains.Application.UI.TreeBrowser.ExportTreeViewFormat format, bool onlySelection,
      System.IO.Stream output, JetBrains.Application.Progress.IProgressIndicator progress) =>
      TreeModelViewExport.ExportTreeView(modelView, format, onlySelection, output, progress);
  }

  /// <summary>The checked view as the user types into it: key presses go where the keyboard's would.</summary>
  public class ExampleView : TreeModelViewChecked
  {
    public ExampleView(TreeModel model, ITreeViewController controller, IUIApplication environment, ITooltipManager tooltipManager,
      IWindowsHookManager windowsHookManager, IActionManager actionManager)
      : base(model, controller, environment, tooltipManager, windowsHookManager, actionManager)
    {
    }

    /// <summary>
    /// Sends each character to OnKeyPress in order, so "lee" becomes three key presses: 'l', 'e',
    /// 'e'. Only key-press events are raised, with no key-down or key-up.
    /// </summary>
    public void Type(string text)
    {
      foreach (var c in text)
        OnKeyPress(new System.Windows.Forms.KeyPressEventArgs(c));
    }

    /// <summary>
    /// Single throws unless exactly one QuickSearchBox is among the view's direct child controls.
    /// </summary>
    public QuickSearchBox QuickSearch => Controls.OfType<QuickSearchBox>().Single();
  }
}
