// Stand-in for the IDE platform's WPF data rules (JetBrains.UI.DataContext.GetDataRulesEventArgs, DataRules, AvalonEx):
// a WPF element answers "get data rules" with the data it can give an action, by data constant. Plain: the rules
// are kept by name; pushing a handler adds it to the element for the lifetime.
using System;
using System.Collections.Generic;
using System.Windows;
using JetBrains.Application.DataContext;
using JetBrains.Lifetimes;

namespace JetBrains.UI.DataContext
{
  public class DataRules
  {
    private readonly Dictionary<string, Tuple<object, Delegate>> myRules = new Dictionary<string, Tuple<object, Delegate>>();

    public void AddRule<T>(string name, DataConstant<T> constant, Func<IDataContext, T> rule) where T : class =>
      myRules[name] = Tuple.Create<object, Delegate>(constant, rule);

    public static void AddRule<T>(DataRules rules, string name, DataConstant<T> constant, Func<IDataContext, T> rule) where T : class =>
      rules.AddRule(name, constant, rule);

    /// <summary>The data that the rules give for the constant in the context, or null.</summary>
    public T GetData<T>(DataConstant<T> constant, IDataContext context) where T : class
    {
      foreach (var rule in myRules.Values)
        if (ReferenceEquals(rule.Item1, constant))
          return ((Func<IDataContext, T>) rule.Item2)(context);
      return null;
    }
  }

  public class GetDataRulesEventArgs : RoutedEventArgs
  {
    public delegate void GetDataRulesEventHandler(object sender, GetDataRulesEventArgs args);

    public static readonly RoutedEvent GetDataRulesEvent = EventManager.RegisterRoutedEvent("GetDataRules", RoutingStrategy.Bubble,
      typeof(GetDataRulesEventHandler), typeof(GetDataRulesEventArgs));

    public GetDataRulesEventArgs() : base(GetDataRulesEvent)
    {
    }

    public DataRules DataRules { get; } = new DataRules();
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
