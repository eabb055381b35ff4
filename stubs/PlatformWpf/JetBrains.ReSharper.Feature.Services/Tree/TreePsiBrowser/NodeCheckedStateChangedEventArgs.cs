// Stand-in for the IDE's tree browsers
// (JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser.NodeCheckedStateChangedEventArgs): a row's check box
// changed: the row's node and its new state (null: partly checked).
using System;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser
{
  public class NodeCheckedStateChangedEventArgs : EventArgs
  {
    public NodeCheckedStateChangedEventArgs(TreeModelNode node, bool? current)
    {
      Node = node;
      Current = current;
    }

    public TreeModelNode Node { get; }
    public bool? Current { get; }
  }
}
