// Stand-in for the IDE platform's tree-list view contracts (JetBrains.Application.UI.Controls.TreeListView.Contracts):
// what a tree-list view reads a tree through — root, children, parents, identities that survive rebuilds — and the
// change notifications it listens to.
using System;
using System.Collections;
using System.Collections.Generic;

namespace JetBrains.Application.UI.Controls.TreeListView.Contracts
{
  public enum ResetType { NodesResetChildrenStructure, NodesResetPresentation }

  public delegate void ResetChangeDelegate(ITreeModelChangeTracker tracker, object node, ResetType resetType);

  public interface ITreeModelChangeTracker
  {
    event Action<ITreeModelChangeTracker> ModelChanging;
    event ResetChangeDelegate NotifyReset;
    event Action<ITreeModelChangeTracker> ModelChanged;
  }

  public interface ITreeStateRestoreSupportAdvanced
  {
    IEnumerable<object> FromIdentity(object identity);
    object GetParent(object model);
  }

  public interface ITreeStateRestoreSupportSimple
  {
    object GetIdentity(object model);
    ITreeStateRestoreSupportAdvanced GetAdvanced();
  }

  public interface ITreeModelProvider
  {
    object Root { get; }
    bool HasChildren(object model);
    IList GetChildren(object parent);
    ITreeModelChangeTracker GetChangeTracker();
    IEqualityComparer<object> GetCustomComparer();
    ITreeStateRestoreSupportSimple GetStateRestoreSupport();
  }
}
