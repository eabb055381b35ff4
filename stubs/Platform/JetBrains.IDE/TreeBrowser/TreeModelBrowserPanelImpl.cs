// Stand-in for the IDE's tree browser panel (JetBrains.IDE.TreeBrowser.TreeModelBrowserPanelImpl): the panel that
// shows a descriptor's model in a WinForms hosting control; it makes its tree when the control is loaded (or the tree
// is first asked for), replaces the model or presents it again when asked to update, and tells about focus changes.
// Plain: no preview pane, no action bar.
using System;
using System.Windows.Forms;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Lifetimes;

namespace JetBrains.IDE.TreeBrowser
{
  public abstract class TreeModelBrowserPanelImpl
  {
    private readonly LifetimeDefinition myLifetimeDefinition = new LifetimeDefinition();
    protected readonly Lifetime myLifetime;
    private Control myTree;

    protected TreeModelBrowserPanelImpl(TreeModelBrowserDescriptorBase descriptor, IUIApplication environment, IActionBarManager actionBarManager)
    {
      Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
      Environment = environment;
      ActionBarManager = actionBarManager;
      myLifetime = myLifetimeDefinition.Lifetime;
      HostingControl = new UserControl { Name = "TreeModelBrowserPanel" };
      HostingControl.Load += (sender, args) => GC.KeepAlive(Tree);
      HostingControl.Disposed += (sender, args) => myLifetimeDefinition.Terminate();
    }

    /// <summary>The WinForms control the panel shows in.</summary>
    public UserControl HostingControl { get; }

    public bool ContainsFocus => HostingControl.ContainsFocus;
    public System.Drawing.Rectangle Bounds => HostingControl.Bounds;
    public Padding Margin { get => HostingControl.Margin; set => HostingControl.Margin = value; }
    public Padding Padding { get => HostingControl.Padding; set => HostingControl.Padding = value; }

    public TreeModelBrowserDescriptorBase Descriptor { get; }
    public IUIApplication Environment { get; }
    public IActionBarManager ActionBarManager { get; }
    public TreeModel TreeModel { get; private set; }
    public virtual bool PreviewVisible => false;

    /// <summary>The tree, made on first use.</summary>
    public Control Tree
    {
      get
      {
        if (myTree == null)
        {
          TreeModel = Descriptor.Model;
          myTree = CreateTree();
          myTree.Dock = DockStyle.Fill;
          HostingControl.Controls.Add(myTree);
        }
        return myTree;
      }
    }

    /// <summary>Shows the descriptor's model: a new model replaces the old, the same one is presented again.</summary>
    public void UpdateView()
    {
      GC.KeepAlive(Tree);
      if (TreeModel != Descriptor.Model)
      {
        TreeModel = Descriptor.Model;
        ReplaceModel(TreeModel);
      }
      else
        UpdateAllNodesPresentation();
    }

    protected virtual StructuredPresenter<TreeModelNode, IPresentableItem> GetPresenter() => Descriptor.Presenter;

    protected virtual void OnFocusedNodeChanged(EventArgs e)
    {
    }

    protected abstract void UpdateAllNodesPresentation();
    protected abstract void ReplaceModel(TreeModel treeModel);
    protected abstract TreeModelNode SelectedModel();
    protected abstract Control CreateTree();
  }
}
