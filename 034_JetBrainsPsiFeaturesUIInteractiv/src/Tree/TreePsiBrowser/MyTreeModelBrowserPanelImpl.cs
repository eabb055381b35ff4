/*
 * Hosts a tree model browser in a WPF Decorator wrapped by an EitherControl. The first Loaded
 * event builds the tree, the optional preview split container and the action bar, and it does so
 * only once. Update requests raised by the descriptor are merged into a pending update kind that
 * only grows in strength. PerformUpdate then applies the merged kind and reloads the pending kind
 * from the descriptor. Preview visibility, orientation and splitter position are stored per
 * descriptor type through the panel persistence object. Subclasses supply the tree, the model
 * replacement, node refreshing and the selected node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using JetBrains.Annotations;
using JetBrains.Application.Settings;
using JetBrains.Application.Settings.Implementation;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Threading;
using JetBrains.UI.Extensions;
using JetBrains.Util;
using JetBrains.Util.Threading;
using Control = System.Windows.Forms.Control;
using Orientation = System.Windows.Forms.Orientation;

namespace JetBrains.Psi.Features.UIInteractive.Core.Tree.TreePsiBrowser
{
  public abstract class MyTreeModelBrowserPanelImpl
  {
    protected readonly Lifetime myLifetime;

    /// <summary>
    /// Local preview visibility flag. It is bound to the outer frame's and the preview frame's
    /// on-screen visibility whenever an outer frame is set.
    /// </summary>
    private readonly IProperty<bool> myIsPreviewVisible = new Property<bool>("IsPreviewVisible");
    private readonly IProperty<WindowFrame> myOuterFrame;
    private readonly WindowFrame myPreviewFrame;

    private readonly TreeModelBrowserDescriptorBase myDescriptor;
    private readonly TreeModelBrowserPanelPersistence myPersistence;

    /// <summary>
    /// Set once the UI has been built. Descriptor update requests are ignored until then.
    /// </summary>
    private bool myInitializedCustom;

    [CanBeNull]
    private Control myPreviewControl;

    [CanBeNull]
    private SplittedContainer mySplitContainer;

    [CanBeNull]
    private TreeModel myTreeModel;

    /// <summary>
    /// Created on the first queued preview sync and reused afterwards.
    /// </summary>
    [CanBeNull]
    private GroupingEvent mySynchronizePreview;

    private readonly Decorator myHostingControl;
    private EitherControl myHostingEitherControl;

    /// <summary>
    /// Focus changes that arrive within this half second are grouped into a single preview sync.
    /// </summary>
    protected static readonly TimeSpan KeyboardDelay = TimeSpan.FromSeconds(0.5);

    protected MyTreeModelBrowserPanelImpl(Lifetime lifetime,
      TreeModelBrowserDescriptorBase descriptor,
      IUIApplication environment)
    {
      myPreviewFrame = new WindowFrame(environment.Threading);
      myOuterFrame = new Property<WindowFrame>("WindowFrame", WindowFrame.CreateDummyFrame(environment.Threading));

      // The preview frame and outer frame are already created before this check, but nothing reads
      // the descriptor earlier.
      if (descriptor == null)
        throw new ArgumentNullException(nameof(descriptor));

      myLifetime = lifetime;
      // Settings are keyed by the descriptor's runtime type name together with its solution.
      myPersistence = new TreeModelBrowserPanelPersistence(descriptor.GetType().Name, Shell.Instance.GetComponent<SettingsStore>(), descriptor.Solution);

      myLifetime = lifetime;
      myDescriptor = descriptor;
      Environment = environment;

      // Subscribes to descriptor updates for the lifetime and unsubscribes when the lifetime ends.
      myLifetime.AddBracket(
        () => myDescriptor.UpdateRequested += DescriptorUpdateRequested,
        () => myDescriptor.UpdateRequested -= DescriptorUpdateRequested);

      myHostingControl = new Decorator {Name = "TreeModelBrowserPanel"};
      myHostingEitherControl = new EitherControl(myHostingControl);
      lifetime.AddDispose(myHostingEitherControl);
      // Each Loaded event queues OnLoading through the reentrancy guard. OnLoading builds the UI
      // only the first time.
      myHostingControl.Loaded += (sender, args) =>
      {
        ReentrancyGuard.Current.ExecuteOrQueue("LoadTMBP", OnLoading);
      };

      // Every outer frame value gets its own lifetime for the visibility binding. Switch-to-frame
      // requests from the preview frame are forwarded to the outer frame.
      myOuterFrame.ForEachValue(EternalLifetime.Instance, (lifetimeOuterFrame, frameOuter) => {
        PropertyBinding.CreateAndMultibinding(lifetimeOuterFrame, myIsPreviewVisible, frameOuter.IsVisibleOnScreen, myPreviewFrame.IsVisibleOnScreen);
        myPreviewFrame.SwitchToFrameRequested.FlowInto(lifetimeOuterFrame, frameOuter.SwitchToFrameRequested);
      });

      // A request to switch to the preview frame turns the preview on. The setter ignores this
      // when preview is unsupported.
      myPreviewFrame.SwitchToFrameRequested.Advise(myLifetime, () => PreviewVisible = true);
    }

    public EitherControl Control => myHostingEitherControl;
    public IUIApplication Environment { get; }

    protected IActionBar ActionBar { get; private set; }
    protected UpdateKind UpdatePending { get; private set; }

    protected virtual void InitializeCustomBar()
    {

    }

    void DescriptorUpdateRequested(object sender, UpdateEventArgs e)
    {
      if (!myInitializedCustom)
        return;

      // Requests that arrive before initialization are dropped. InitializeCustomControl reads the
      // descriptor's model directly, so nothing is lost at build time.
      RequestUpdate(e.Kind, e.Immediate);
    }

    protected virtual void RequestPendingUpdate()
    {
      PerformUpdate();
    }

    protected virtual void RequestImmediateUpdate()
    {
      // An immediate update also refreshes the action bar state once the bar exists.
      PerformUpdate();

      if (ActionBar != null)
        ActionBar.Update();
    }

    protected void RequestUpdate(UpdateKind kind, bool immediate)
    {
      // Merges the new kind with the one already pending. Immediate requests are applied first. If
      // the descriptor still needs an update afterwards, a pending update runs as well.
      UpdatePending = CalculateUpdateKind(kind, UpdatePending);

      if (immediate)
        RequestImmediateUpdate();

      if (UpdatePending != UpdateKind.Update_None)
        RequestPendingUpdate();
    }

    protected abstract void UpdateAllNodesPresentation();
    protected abstract void ReplaceModel(TreeModel treeModel);

    protected virtual void PerformUpdate()
    {
      // Combines what the descriptor reports as needed with the pending kind, and passes the
      // stronger of the two to the descriptor.
      var kind = CalculateUpdateKind(myDescriptor.NeedUpdate(), UpdatePending);

      myDescriptor.Update(kind);

      switch (kind)
      {
        case UpdateKind.Update_ViewOnly:
          UpdateAllNodesPresentation();
          break;

        case UpdateKind.Update_ViewAndModel:
          // Model refreshes only replace the tree's model when the descriptor hands out a
          // different model instance. Otherwise only the node presentations are refreshed.
          if (myTreeModel != myDescriptor.Model)
          {
            myTreeModel = myDescriptor.Model;
            ReplaceModel(myTreeModel);
            break;
          }

          UpdateAllNodesPresentation();
          break;

        default:
          throw new ArgumentOutOfRangeException();

        case UpdateKind.Update_None:
          break;
      }

      // Pending state is taken from the descriptor after the update, so work it still reports as
      // needed stays queued.
      UpdatePending = myDescriptor.NeedUpdate();
    }

    /// <summary>
    /// Returns the stronger of two kinds, in the order None, then ViewOnly, then ViewAndModel. For
    /// example, b = ViewOnly with a = ViewAndModel gives ViewAndModel, while b = ViewOnly with a =
    /// None stays ViewOnly. An unknown value of b throws.
    /// </summary>
    private UpdateKind CalculateUpdateKind(UpdateKind a, UpdateKind b)
    {
      var updateKind = b;
      switch (updateKind)
      {
        case UpdateKind.Update_None:
          updateKind = a;
          break;

        case UpdateKind.Update_ViewOnly:
          if (a == UpdateKind.Update_ViewAndModel)
            updateKind = a;
          break;

        case UpdateKind.Update_ViewAndModel:
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }
      return updateKind;
    }

    #region Preview

    public bool PreviewSupported
    {
      get
      {
        // Asserts that the descriptor wants no preview and returns false, so the preview branches
        // in this class do not run while it holds.
        Assertion.Assert(myDescriptor.PreviewSupport == PreviewSupport.PreviewSupport_None, "Not supported in this version");
        return false;
      }
    }

    public Orientation PreviewOrientation
    {
      // A horizontal splitter layout corresponds to Vertical orientation, and the other way round.
      get { return mySplitContainer.Horizontal ? Orientation.Vertical : Orientation.Horizontal; }

      set
      {
        if (value == PreviewOrientation)
          return;

        mySplitContainer.Horizontal = value == Orientation.Vertical;
        myPersistence.SavePreviewOrientation(value);

        // Splitter positions are stored per orientation, so the position for the new orientation
        // is reloaded after switching.
        RestoreSplitPosition();

        OnPreviewOrientationChanged();
      }
    }

    public virtual bool PreviewVisible
    {
      get { return PreviewSupported && myIsPreviewVisible.Value; }

      set
      {
        // Setting the current value, or any value when preview is unsupported, does nothing.
        if (!PreviewSupported || value == myIsPreviewVisible.Value)
          return;

        myIsPreviewVisible.Value = value;
        myPersistence.SavePreviewVisible(value);
        // Hiding the preview collapses the container to the tree panel only. Showing it restores
        // the splitter position and synchronizes the preview content.
        mySplitContainer.PanelVisibility = value ? SplitPanelVisibility.Both : SplitPanelVisibility.Panel1;

        if (value)
        {
          RestoreSplitPosition();
          SynchronizePreview();
        }

        OnPreviewOrientationChanged();
      }
    }

    public string PreviewActionName
    {
      get { return myDescriptor.PreviewActionName; }
    }

    public IPresentableItem PreviewCaption
    {
      get { return ((SplittedPanel)mySplitContainer.Panel2).PresentableItem; }
      set { ((SplittedPanel)mySplitContainer.Panel2).PresentableItem = value; }
    }

    void RestoreSplitPosition()
    {
      // Uses 300 when no position has been stored for the current orientation.
      mySplitContainer.SplitterPosition = myPersistence.LoadPreviewSplitterPosition(PreviewOrientation, 300);
    }

    void SplitterMoved(object sender, EventArgs e)
    {
      myPersistence.SavePreviewSplitterPosition(PreviewOrientation, mySplitContainer.SplitterPosition);
    }

    protected virtual void OnPreviewOrientationChanged()
    {

    }

    protected virtual void OnFocusedNodeChanged(EventArgs e)
    {
      QueueSynchronizePreview();
    }

    void QueueSynchronizePreview()
    {
      // Syncing is skipped while the preview is hidden, unless the descriptor marks preview as
      // required.
      if (!PreviewVisible && myDescriptor.PreviewSupport != PreviewSupport.PreviewSupport_Required)
        return;

      if (mySynchronizePreview == null)
      {
        mySynchronizePreview = Environment.Threading.CreateGroupingEvent(myLifetime, "TMBP.QueueSynchronizePreview" , KeyboardDelay, SynchronizePreview);
      }

      mySynchronizePreview.FireIncoming();
    }

    public virtual void SynchronizePreview()
    {
      IPresentableItem item;
      using (Environment.ShellLocks.UsingReadLock())
      {
        // When preview is required, the descriptor receives a null caption item and its result is
        // not written back to the caption panel.
        item = myDescriptor.PreviewSupport == PreviewSupport.PreviewSupport_Required ? null : ((SplittedPanel)mySplitContainer.Panel2).PresentableItem;
        // The descriptor fills the preview control for the selected node under a read lock and may
        // change the caption item.
        myDescriptor.PreviewUpdate((EitherControl)myPreviewControl, SelectedModel(), ref item);

        if (myDescriptor.PreviewSupport != PreviewSupport.PreviewSupport_Required)
        {
          ((SplittedPanel)mySplitContainer.Panel2).PresentableItem = item;
        }
      }
    }

    #endregion

    protected abstract TreeModelNode SelectedModel();

    protected virtual void OnLoading()
    {
      // The guard makes later Loaded events after the first one do nothing.
      if (!myInitializedCustom)
      {
        myInitializedCustom = true;
        InitializeCustomControl();
      }
    }

    protected virtual StructuredPresenter<TreeModelNode, IPresentableItem> GetPresenter()
    {
      return myDescriptor.Presenter;
    }

    protected abstract UIElement CreateTree();

    protected virtual UIElement CreateActionBar(IActionBarManager actionBarManager, string actionID)
    {
      return actionBarManager.CreateActionBarForAvalonControl(myLifetime, actionID, Control);
    }

    protected virtual void InitializeCustomControl()
    {
      // The whole build runs inside the model's update cookie, and the tree is created from the
      // model captured here.
      using (myDescriptor.Model.UpdateCookie())
      {
        myTreeModel = myDescriptor.Model;
        
        var tree = CreateTree();

        if (PreviewSupported)
        {
          myPreviewControl = (Control)myDescriptor.PreviewCreateControl(myPreviewFrame);
          // Visibility falls back to whether the descriptor assumes a preview. Orientation
          // defaults to horizontal, and both panels keep at least 20 of size.
          myIsPreviewVisible.Value = myPersistence.LoadPreviewVisible(myDescriptor.PreviewSupport == PreviewSupport.PreviewSupport_Assumed);

          mySplitContainer = new SplittedContainer(Environment.Theming)
            {
              Horizontal = myPersistence.LoadPreviewOrientation(Orientation.Horizontal) == Orientation.Vertical,
              FixedPanel = SplitFixedPanel.Panel1,
              Dock = DockStyle.Fill,
              Panel1 = {MinSize = 20},
              Panel2 = {MinSize = 20}
            };
          mySplitContainer.Panel1.ShowCaption = false;
          mySplitContainer.Panel1.BorderStyle = BorderStyles.NoBorder;
          mySplitContainer.Panel2.ShowCaption = true;
          mySplitContainer.Panel2.CaptionLocation = Locations.Left;
          mySplitContainer.Panel2.BorderStyle = BorderStyles.NoBorder;
          mySplitContainer.SplitterPositionChanged += SplitterMoved;

          myPreviewControl.Dock = DockStyle.Fill;
          mySplitContainer.Panel2.Controls.Add(myPreviewControl);

          mySplitContainer.PanelVisibility = myIsPreviewVisible.Value
            ? SplitPanelVisibility.Both
            : SplitPanelVisibility.Panel1;

          RestoreSplitPosition();
        }

        // Two-row grid whose first row is sized Auto and second row "*". The tree goes at (0,1)
        // and the action bar, if any, at (0,0).
        var grid = new Grid().Rows("Auto", "*");
        var panel = grid.Cols("*");
        panel.AddChild(tree.InGrid(0, 1));

        InitializeCustomBar();
        
        var actionBarManager = Shell.Instance.TryGetComponent<IActionBarManager>();
        // The action bar is added only when the descriptor gives an ID and the shell provides an
        // action bar manager.
        if (!string.IsNullOrEmpty(myDescriptor.ActionBarID) && actionBarManager != null)
        {
          var ctrl = CreateActionBar(actionBarManager, myDescriptor.ActionBarID);
          panel.AddChild(ctrl.InGrid(0, 0));
        }
        myHostingControl.Child = panel;
      }
    }

    public TreeModelBrowserDescriptorBase Descriptor => myDescriptor;
    [CanBeNull]
    public TreeModel TreeModel => myTreeModel;
  }
}
