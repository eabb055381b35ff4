// Stand-in for the IDE's navigation (JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions): opening a
// project-model element or a syntax node in the editor. Plain: no editor is opened: the listeners of Navigated are told
// of each target, and the nodes navigated to are kept.
using System;
using System.Collections.Generic;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions
{
  public static class NavigationExtensions
  {
    /// <summary>Told of each element navigated to.</summary>
    public static event Action<object> Navigated;

    public static IList<ITreeNode> NavigatedNodes { get; } = new List<ITreeNode>();

    public static bool Navigate(this IProjectModelElement element, PopupWindowContextSource windowContext, bool transferFocus) => Report(element);

    public static bool NavigateToTreeNode(this ITreeNode node, bool activate)
    {
      NavigatedNodes.Add(node);
      return Report(node);
    }

    public static bool NavigateToNode(this ITreeNode node, bool activate) => node.NavigateToTreeNode(activate);

    /// <summary>Tells the listeners of the target; false for none.</summary>
    public static bool Report(object target)
    {
      if (target == null) return false;
      Navigated?.Invoke(target);
      return true;
    }
  }
}
