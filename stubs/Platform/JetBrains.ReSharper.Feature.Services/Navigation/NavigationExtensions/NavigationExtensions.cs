// Stand-in for the IDE's navigation (JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions): opening a
// syntax node in the editor. Plain: the nodes navigated to are kept; the editor is not driven.
using System.Collections.Generic;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions
{
  public static class NavigationExtensions
  {
    public static IList<ITreeNode> NavigatedNodes { get; } = new List<ITreeNode>();

    public static bool NavigateToTreeNode(this ITreeNode node, bool activate)
    {
      NavigatedNodes.Add(node);
      return true;
    }

    public static bool NavigateToNode(this ITreeNode node, bool activate) => node.NavigateToTreeNode(activate);
  }
}
