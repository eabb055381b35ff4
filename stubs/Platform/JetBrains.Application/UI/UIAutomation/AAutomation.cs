// Stand-in for the IDE platform's automation base (JetBrains.Application.UI.UIAutomation.AAutomation): a view model
// that the platform shows through the view registered for its type. Plain.
namespace JetBrains.Application.UI.UIAutomation
{
  public abstract class AAutomation : JetBrains.Application.UI.Automation.IAutomation
  {
  }
}
