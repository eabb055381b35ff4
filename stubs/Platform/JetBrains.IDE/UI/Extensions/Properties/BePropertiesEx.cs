// Stand-in for the IDE's helpers that bind the front end's input controls to properties
// (JetBrains.IDE.UI.Extensions.Properties). Plain: the control is made over the property, which stays its value.
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Extensions.Properties
{
  public static class BePropertiesEx
  {
    public static BeSpinner GetBeSpinner(this IProperty<int> property, Lifetime lifetime, int minimum, int maximum) =>
      new BeSpinner(property, minimum, maximum);

    public static BeToggleButton GetBeToggleButton(this IProperty<bool> property, BeControl content, Lifetime lifetime) =>
      new BeToggleButton(property, content);
  }
}
