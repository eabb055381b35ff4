/*
 * Adapts a TreeModel to the tree-list-view provider contracts. The model object itself acts as the
 * root, and its children are the model's Roots; items passed to HasChildren, GetChildren and
 * GetParent are otherwise expected to be TreeModelNode instances. The constructor subscribes to
 * the model's Updating and Updated events and relays them as ModelChanging, then a reset of the
 * root's child structure, then ModelChanged. The same instance is also returned as the change
 * tracker and as the simple and advanced state-restore support. Identities are each node's
 * DataValue, and they are mapped back to nodes through the model's lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Application.UI.Controls.TreeListView.Contracts;
using JetBrains.Application.UI.TreeModels;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Special;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class TreeModelProviderFromTreeModel : ITreeModelProvider, ITreeModelChangeTracker,
                                                ITreeStateRestoreSupportSimple,
                                                ITreeStateRestoreSupportAdvanced
  {
    private readonly TreeModel myTreeModel;

    public TreeModelProviderFromTreeModel(TreeModel treeModel)
    {
      myTreeModel = treeModel;
      myTreeModel.Updating += TreeModelOnUpdating;
      myTreeModel.Updated += TreeModelOnUpdated;
    }

    private void TreeModelOnUpdating(object sender, EventArgs eventArgs)
    {
      ModelChanging(this);
    }

    private void TreeModelOnUpdated(object sender, EventArgs eventArgs)
    {
      // The reset targets the model object, which is the root, so the whole child structure is
      // reported as changed before ModelChanged fires.
      NotifyReset(this, myTreeModel, ResetType.NodesResetChildrenStructure);
      ModelChanged(this);
    }

    public object Root
    {
      get
      {
        return myTreeModel;
      }
    }

    public bool HasChildren(object model)
    {
      // The root answers true without consulting the model, even when Roots is empty.
      if (model == myTreeModel)
        return true;
      var node = model as TreeModelNode;
      Assertion.AssertNotNull(node, "TreeModelNode expected");
      return node.HasChildren;
    }

    public IList GetChildren(object parent)
    {
      if (parent == myTreeModel)
        return myTreeModel.Roots;
      var node = parent as TreeModelNode;
      Assertion.AssertNotNull(node, "TreeModelNode expected");
      return node.Children;
    }

    public ITreeModelChangeTracker GetChangeTracker()
    {
      return this;
    }

    public IEqualityComparer<object> GetCustomComparer()
    {
      return null;
    }

    public ITreeStateRestoreSupportSimple GetStateRestoreSupport()
    {
      return this;
    }

    public object GetIdentity(object model)
    {
      var node = model as TreeModelNode;
      // A node with a non-null DataValue is identified by that value, so nodes rebuilt for the
      // same data keep their identity. A non-node item, or a node whose DataValue is null, is its
      // own identity.
      return node.IfNotNull(modelNode => modelNode.DataValue) ?? model;
    }

    public ITreeStateRestoreSupportAdvanced GetAdvanced()
    {
      return this;
    }

    /// <summary>
    /// Starting with empty delegates lets these events be raised without a null check when nothing
    /// is subscribed.
    /// </summary>
    public event Action<ITreeModelChangeTracker> ModelChanging = delegate { };
    public event ResetChangeDelegate NotifyReset = delegate { };
    public event Action<ITreeModelChangeTracker> ModelChanged = delegate { };

    public IEnumerable<object> FromIdentity(object identity)
    {
      // One identity may match several nodes, and ToArray takes a snapshot of the lookup result.
      return myTreeModel.GetNodes(identity).ToArray();
    }

    public object GetParent(object model)
    {
      var node = model as TreeModelNode;
      if (node != null)
        return myTreeModel.GetNodeContainer(node);

      Assertion.Fail("Unxpected element " + model + " passed to GetParent");
      return null;
    }
  }
}
