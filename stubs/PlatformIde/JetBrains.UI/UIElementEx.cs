// Stand-in for the IDE platform's WPF element helpers (JetBrains.UI.Extensions): finding a descendant, an element's
// bounds on screen (adding a child to a panel is GridEx's, in stubs/PlatformWpf).
using System.Windows;
using System.Windows.Media;

namespace JetBrains.UI.Extensions
{
  public static class UIElementEx
  {
    /// <summary>The first descendant of the type in the visual tree, breadth first, or null.</summary>
    public static T FindDescendant<T>(this DependencyObject root) where T : DependencyObject => root.FindDescendant(child => child is T) as T;

    /// <summary>The first descendant in the visual tree that passes the test, breadth first, or null.</summary>
    public static DependencyObject FindDescendant(this DependencyObject root, System.Func<DependencyObject, bool> test)
    {
      var pending = new System.Collections.Generic.Queue<DependencyObject>();
      pending.Enqueue(root);
      while (pending.Count > 0)
      {
        var current = pending.Dequeue();
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
        {
          var child = VisualTreeHelper.GetChild(current, i);
          if (test(child)) return child;
          pending.Enqueue(child);
        }
      }
      return null;
    }

    public static Rect GetElementBoundsInScreenPixels(this FrameworkElement element) =>
      new Rect(element.PointToScreen(new Point(0, 0)), new Size(element.ActualWidth, element.ActualHeight));
  }
}

namespace JetBrains.UI.Extensions.AvalonEx
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
