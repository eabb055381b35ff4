// Stand-in for the IDE platform's WPF helpers (JetBrains.UI.Extensions): the nearest ancestor of a type in the visual
// tree (adding an element to a panel is GridEx's).
using System.Windows;
using System.Windows.Media;

namespace JetBrains.UI.Extensions
{
  public static class VisualTreeEx
  {
    public static T FindVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
    {
      for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
        if (parent is T found) return found;
      return null;
    }
  }
}
