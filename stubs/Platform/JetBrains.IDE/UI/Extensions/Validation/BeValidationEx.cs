// Stand-in for the IDE's helpers that build the front end's controls (JetBrains.IDE.UI.Extensions.Validation): a
// validation rule added to a text box. Plain: the box keeps the rule and its icon.
using System;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Extensions.Validation
{
  public static class BeValidationEx
  {
    /// <summary>The rule gives the error of a text, or null when it accepts it.</summary>
    public static BeTextBox WithValidationRule(this BeTextBox textBox, Lifetime lifetime, Func<string, string> rule, IconModel icon)
    {
      textBox.ValidationRules.Add((rule, icon));
      return textBox;
    }
  }
}
