// Stand-in for the IDE platform's view automation (JetBrains.Application.UI.Automation, .UIAutomation
// .EitherControlAutomation): a view's model ("automation"), an automation that wraps a ready control of either UI
// framework (EitherControl), and the registry that makes a view of a given kind for an automation.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Automation
{
  public interface IAutomation
  {
  }

  public enum ViewKind
  {
    WinForms, Wpf,
    // The kinds of window a view is shown in (part 038's [View] attributes).
    Normal, Light, WPFView, Embedded, SmallWindow, UserControl, DocumentWindow, InternalModel, Modal
  }

  public interface IAutomationViewsRegistry
  {
    T CreateViewBy<T>(Lifetime lifetime, IAutomation automation, ViewKind kind) where T : class;
  }

  /// <summary>Makes views by the automation's type with the factories registered for it.</summary>
  public class AutomationViewsRegistry : IAutomationViewsRegistry
  {
    private readonly Dictionary<Type, Func<Lifetime, IAutomation, ViewKind, object>> myFactories =
      new Dictionary<Type, Func<Lifetime, IAutomation, ViewKind, object>>();

    public void Register<TAutomation>(Func<Lifetime, TAutomation, ViewKind, object> factory) where TAutomation : IAutomation =>
      myFactories[typeof(TAutomation)] = (lifetime, automation, kind) => factory(lifetime, (TAutomation) automation, kind);

    public T CreateViewBy<T>(Lifetime lifetime, IAutomation automation, ViewKind kind) where T : class
    {
      for (var type = automation.GetType(); type != null; type = type.BaseType)
        if (myFactories.TryGetValue(type, out var factory))
          return factory(lifetime, automation, kind) as T;
      throw new InvalidOperationException("No view for " + automation.GetType());
    }
  }
}

namespace JetBrains.Application.UI.UIAutomation
{
  public class EitherControlAutomation : JetBrains.Application.UI.Automation.IAutomation
  {
    public EitherControlAutomation(EitherControl eitherControl) { EitherControl = eitherControl; }
    public EitherControl EitherControl { get; }
  }
}
