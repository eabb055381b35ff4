// Stand-in for the IDE platform's views (JetBrains.Application.UI.Automation.IView<T>): a view of the automation (view
// model) T. A plain marker.
namespace JetBrains.Application.UI.Automation
{
  public interface IView<T>
  {
  }
}
