/*
 * Attached properties that let any input element act as a toggle button without being one. Setting
 * IsVirtualToggleButton to true hooks mouse and key handlers. A left click, Space, or Return where
 * the element accepts Return then flips IsChecked. The IsChecked change callback raises the
 * standard ToggleButton Checked or Unchecked routed event, but only on enabled buttons. IsCall
 * raises the same events on any UIElement and makes no enabled check, so a binding alone can fire
 * them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public static class VirtualToggleButton
  {
    /// <summary>
    /// Defaults to false and binds two-way by default, so a bound flag follows each toggle. Every
    /// real change goes through OnIsCheckedChanged.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
      DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(VirtualToggleButton),
                                          new FrameworkPropertyMetadata(
                                            false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                                            OnIsCheckedChanged));

    public static bool GetIsChecked(DependencyObject dependencyObject)
    {
      return (bool) dependencyObject.GetValue(IsCheckedProperty);
    }

    public static void SetIsChecked(DependencyObject dependencyObject, bool value)
    {
      dependencyObject.SetValue(IsCheckedProperty, value);
    }

    /// <summary>
    /// Raises Checked or Unchecked from a plain value change, with no mouse or key wiring. It works
    /// on any UIElement rather than only on buttons.
    /// </summary>
    public static readonly DependencyProperty IsCallProperty =
      DependencyProperty.RegisterAttached("IsCall", typeof(bool), typeof(VirtualToggleButton),
                                          new FrameworkPropertyMetadata(
                                            false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                                            OnIsCallChanged));

    public static bool GetIsCall(DependencyObject dependencyObject)
    {
      return (bool) dependencyObject.GetValue(IsCallProperty);
    }

    public static void SetIsCall(DependencyObject dependencyObject, bool value)
    {
      dependencyObject.SetValue(IsCallProperty, value);
    }

    private static void OnIsCheckedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is Button button)
      {
        var newValue = (bool) e.NewValue;
        // A disabled button still stores the new value but raises no event. A later change made
        // after enabling raises an event for that change only.
        if (!button.IsEnabled) return;
        if (newValue)
          RaiseCheckedEvent(button);
        else
          RaiseUncheckedEvent(button);
      }
    }

    private static void OnIsCallChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is UIElement element)
      {
        var newValue = (bool) e.NewValue;
        if (newValue)
          RaiseCheckedEvent(element);
        else
          RaiseUncheckedEvent(element);
      }
    }

    public static readonly DependencyProperty IsVirtualToggleButtonProperty =
      DependencyProperty.RegisterAttached("IsVirtualToggleButton", typeof(bool), typeof(VirtualToggleButton),
                                          new FrameworkPropertyMetadata(false, OnIsVirtualToggleButtonChanged));

    public static bool GetIsVirtualToggleButton(DependencyObject d)
    {
      return (bool) d.GetValue(IsVirtualToggleButtonProperty);
    }

    public static void SetIsVirtualToggleButton(DependencyObject d, bool value)
    {
      d.SetValue(IsVirtualToggleButtonProperty, value);
    }

    private static void OnIsVirtualToggleButtonChanged(
      DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
    {
      if (dependencyObject is IInputElement inputElement)
      {
        // WPF calls this only when the value really changes, so setting true twice attaches the
        // handlers once, and false removes them again.
        if ((bool) eventArgs.NewValue)
        {
          inputElement.MouseLeftButtonDown += OnMouseLeftButtonDown;
          inputElement.KeyDown += OnKeyDown;
        }
        else
        {
          inputElement.MouseLeftButtonDown -= OnMouseLeftButtonDown;
          inputElement.KeyDown -= OnKeyDown;
        }
      }
    }

    private static RoutedEventArgs RaiseCheckedEvent(UIElement target)
    {
      // A null target raises nothing and yields null.
      if (target == null)
        return null;

      var args = new RoutedEventArgs {RoutedEvent = ToggleButton.CheckedEvent};
      RaiseEvent(target, args);
      return args;
    }

    internal static RoutedEventArgs RaiseUncheckedEvent(UIElement target)
    {
      if (target == null)
        return null;

      var args = new RoutedEventArgs {RoutedEvent = ToggleButton.UncheckedEvent};
      RaiseEvent(target, args);
      return args;
    }

    private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // The press is marked handled before toggling, so parents do not react to the same click.
      // The sender is toggled rather than the source, so clicks on child content still toggle the
      // hooked element.
      e.Handled = true;
      if (sender is DependencyObject dependencyObject)
        UpdateIsChecked(dependencyObject);
    }

    private static void OnKeyDown(object sender, KeyEventArgs e)
    {
      // Ignores keys that bubble up from child elements, so a Space typed in a nested text box
      // does not toggle its container.
      if (e.OriginalSource != sender)
        return;
      if (e.Key == Key.Space)
      {
        // Alt+Space is passed through unhandled and never toggles.
        if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
          return;
        if (sender is DependencyObject dependencyObject)
          UpdateIsChecked(dependencyObject);
        e.Handled = true;
      }
      else if (e.Key == Key.Return)
      {
        if (sender is DependencyObject dependencyObject)
        {
          // Return toggles only where KeyboardNavigation.AcceptsReturn is set on the element;
          // otherwise the key is left unhandled for other handlers.
          if (!KeyboardNavigation.GetAcceptsReturn(dependencyObject))
            return;
          UpdateIsChecked(dependencyObject);
          e.Handled = true;
        }
      }
    }

    private static void UpdateIsChecked(DependencyObject d)
    {
      // Reads the current value and writes its negation; for example false becomes true, which
      // runs OnIsCheckedChanged and raises Checked.
      var isChecked = !GetIsChecked(d);
      SetIsChecked(d, isChecked);
    }

    /// <summary>
    /// Dispatches to RaiseEvent on a UIElement or a ContentElement, the two WPF kinds that can
    /// raise routed events. Any other object is ignored.
    /// </summary>
    private static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
    {
      if (target is UIElement element)
      {
        element.RaiseEvent(args);
        return;
      }
      if (target is ContentElement contentElement)
      {
        contentElement.RaiseEvent(args);
      }
    }
  }
}
