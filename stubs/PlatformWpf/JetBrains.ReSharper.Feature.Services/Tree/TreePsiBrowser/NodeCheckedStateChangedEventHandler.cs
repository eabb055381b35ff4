// Stand-in for the IDE's tree browsers
// (JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser.NodeCheckedStateChangedEventHandler): a handler of a row's
// check-box change.
namespace JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser
{
  public delegate void NodeCheckedStateChangedEventHandler(object sender, NodeCheckedStateChangedEventArgs args);
}
