// Stand-in for the IDE platform's WPF data rules (JetBrains.UI.DataContext.GetDataRulesEventArgs, AvalonEx): a WPF
// element answers "get data rules" with the data rules it can give an action (stubs/Platform's rules). Plain: pushing
// a handler adds it to the element for the lifetime.
using System;
using System.Collections.Generic;
using System.Windows;
using JetBrains.Application.DataContext;
using JetBrains.Lifetimes;

namespace JetBrains.UI.DataContext
{
  public class GetDataRulesEventArgs : RoutedEventArgs
  {
    public delegate void GetDataRulesEventHandler(object sender, GetDataRulesEventArgs args);

    public static readonly RoutedEvent GetDataRulesEvent = EventManager.RegisterRoutedEvent("GetDataRules", RoutingStrategy.Bubble,
      typeof(GetDataRulesEventHandler), typeof(GetDataRulesEventArgs));

    public GetDataRulesEventArgs() : base(GetDataRulesEvent)
    {
    }

    /// <summary>The rules the element gives (added with DataRules.AddRule of JetBrains.Application.DataContext).</summary>
    public IList<IDataRule> DataRules { get; } = new List<IDataRule>();
  }

  public static class AvalonEx
  {
    /// <summary>Adds the handler of the routed event to the element while the lifetime lives.</summary>
    public static void PushHandler<THandler>(this UIElement element, Lifetime lifetime, RoutedEvent routedEvent, THandler handler) where THandler : Delegate =>
      lifetime.Bracket(() => element.AddHandler(routedEvent, handler), () => element.RemoveHandler(routedEvent, handler));

    public static void PushHandler(this UIElement element, Lifetime lifetime, RoutedEvent routedEvent, GetDataRulesEventArgs.GetDataRulesEventHandler handler) =>
      element.PushHandler<GetDataRulesEventArgs.GetDataRulesEventHandler>(lifetime, routedEvent, handler);

    public static void PushHandler(this UIElement element, Lifetime lifetime, RoutedEvent routedEvent, System.Windows.Input.KeyEventHandler handler) =>
      element.PushHandler<System.Windows.Input.KeyEventHandler>(lifetime, routedEvent, handler);

    public static void PushHandler<THandler>(this UIElement element, Lifetime lifetime, RoutedEvent routedEvent, THandler handler, bool handledEventsToo) where THandler : Delegate =>
      lifetime.Bracket(() => element.AddHandler(routedEvent, handler, handledEventsToo), () => element.RemoveHandler(routedEvent, handler));
  }
}
