// Stand-in for the IDE platform's WPF helpers (JetBrains.UI.Extensions.AvalonEx): work for the time an element is
// loaded, and adding an element to a panel.
using System;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Lifetimes;

namespace JetBrains.UI.Extensions.AvalonEx
{
  public static class FrameworkElementAvalonEx
  {
    /// <summary>Runs the action each time the element is loaded, with a lifetime that ends when it is unloaded.</summary>
    public static void WhenLoaded(this FrameworkElement element, Action<Lifetime> action)
    {
      LifetimeDefinition loaded = null;
      element.Loaded += (sender, args) =>
      {
        loaded?.Terminate();
        loaded = new LifetimeDefinition();
        action(loaded.Lifetime);
      };
      element.Unloaded += (sender, args) => loaded?.Terminate();
    }

    public static void AddChild(this Panel panel, UIElement child) => panel.Children.Add(child);
  }
}
