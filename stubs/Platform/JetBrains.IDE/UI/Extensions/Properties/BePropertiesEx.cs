// Stand-in for the IDE's helpers that bind the front end's input controls to properties
// (JetBrains.IDE.UI.Extensions.Properties). Working: the control follows the property and sets it when the front end
// changes it, while the lifetime lives.
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Extensions.Properties
{
  public static class BePropertiesEx
  {
    public static BeSpinner GetBeSpinner(this IProperty<int> property, Lifetime lifetime, int minimum, int maximum)
    {
      var spinner = new BeSpinner(minimum, maximum);
      property.FlowIntoRd(lifetime, spinner.Value);
      spinner.Value.Change.Advise(lifetime, value => property.Value = value);
      return spinner;
    }

    public static BeToggleButton GetBeToggleButton(this IProperty<bool> property, BeControl content, Lifetime lifetime)
    {
      var button = new BeToggleButton(content);
      property.FlowIntoRd(lifetime, button.IsChecked);
      button.IsChecked.Change.Advise(lifetime, value => property.Value = value);
      return button;
    }
  }
}
