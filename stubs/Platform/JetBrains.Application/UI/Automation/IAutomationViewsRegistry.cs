// Stand-in for the IDE platform's view automation (JetBrains.Application.UI.Automation, .UIAutomation
// .EitherControlAutomation): a view's model ("automation"), an automation that wraps a ready control of either UI
// framework (EitherControl), and the registry that makes a view of a given kind for an automation.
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
}

namespace JetBrains.Application.UI.UIAutomation
{
  public class EitherControlAutomation : JetBrains.Application.UI.Automation.IAutomation
  {
    public EitherControlAutomation(EitherControl eitherControl) { EitherControl = eitherControl; }
    public EitherControl EitherControl { get; }
  }
}
