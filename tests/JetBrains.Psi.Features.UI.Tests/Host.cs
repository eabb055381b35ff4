using System;
using System.Linq;
using System.Windows.Forms;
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
using JetBrains.Psi.Features.UI.DevExpressTreeView;

namespace JetBrains.Psi.Features.UI.Tests
{
  /// <summary>The host's part: the IDE's services, a model of names and a descriptor that presents them.</summary>
  public class Host
  {
    public readonly UIApplication Environment = new UIApplication();
    public readonly ActionManager ActionManager = new ActionManager();
    public readonly Model Model = new Model();
    public readonly Descriptor Descriptor;

    public Host()
    {
      Descriptor = new Descriptor(this);
    }

    /// <summary>Fruits (Apples (Gala, Granny Smith), Pears), Vegetables (Carrots, Leeks).</summary>
    public Host WithFruits()
    {
      var fruits = Model.Add(null, "Fruits");
      var apples = Model.Add(fruits, "Apples");
      Model.Add(apples, "Gala");
      Model.Add(apples, "Granny Smith");
      Model.Add(fruits, "Pears");
      var vegetables = Model.Add(null, "Vegetables");
      Model.Add(vegetables, "Carrots");
      Model.Add(vegetables, "Leeks");
      return this;
    }

    public View CreateView()
    {
      var view = new View(this) { Width = 300, Height = 400, Presenter = Descriptor.Presenter };
      view.CreateControl();
      return view;
    }

    public TreeModelNode Node(string name) => Model.GetNodes(name).Single();
  }

  public class Model : TreeSimpleModel
  {
    public Node Add(Node parent, string name)
    {
      var node = new Node(this, parent, name);
      if (parent == null) RootsUnsorted.Add(node);
      else parent.Items.Add(node);
      return node;
    }
  }

  public class Node : TreeModelNodeBase
  {
    public Node(TreeModel model, TreeModelNode parent, string name) : base(model, parent, name) { }
    public FakeBindableList<TreeModelNode> Items { get; } = new FakeBindableList<TreeModelNode>();
    public override IBindableCollection<TreeModelNode> ChildrenUnsorted => Items;
  }

  public class Descriptor : TreeModelBrowserDescriptor, IExportableDescriptor
  {
    private readonly Host myHost;
    private readonly StructuredPresenter<TreeModelNode, IPresentableItem> myPresenter = new StructuredPresenter<TreeModelNode, IPresentableItem>();

    public Descriptor(Host host) : base(null, host.Environment, new TooltipManager(), new WindowsHookManager(), host.ActionManager)
    {
      myHost = host;
      myPresenter.Present<string>((value, item, node, state) => item.RichText = value);
    }

    public override TreeModel Model => myHost.Model;
    public override StructuredPresenter<TreeModelNode, IPresentableItem> Presenter => myPresenter;
    public override bool SupportMultiSelection => true;
    public override bool QuickSearchSupported => true;
    public override bool GuardActions => false;
    public override bool QuickSearchMatches(TreeModelNode modelNode, string text) =>
      modelNode.DataValue.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;

    public void ExportTreeView(TreeModelView modelView, JetBrains.Application.UI.TreeBrowser.ExportTreeViewFormat format, bool onlySelection,
      System.IO.Stream output, JetBrains.Application.Progress.IProgressIndicator progress) =>
      TreeModelViewExport.ExportTreeView(modelView, format, onlySelection, output, progress);
  }

  /// <summary>The checked view, with the user's key presses.</summary>
  public class View : TreeModelViewChecked
  {
    public View(Host host)
      : base(host.Model, host.Descriptor, host.Environment, new TooltipManager(), new WindowsHookManager(), host.ActionManager)
    {
    }

    public void Type(string text)
    {
      foreach (var c in text) OnKeyPress(new KeyPressEventArgs(c));
    }

    public void Press(Keys key) => ProcessDialogKey(key);

    public QuickSearchBox QuickSearch => Controls.OfType<QuickSearchBox>().Single();

    public string Rows => DevExpressTreeViewHelper.DumpNodesRecursive(this, visibleOnly: true).Replace(System.Environment.NewLine, "|");
  }
}
