// Stand-in for the IDE front end's UI model (JetBrains.Rider.Model.UIAutomation.BeTextBox): a text box bound to a
// back-end property, with the validation rules the back end gives it. Plain: typing sets the property; the error is
// that of the first rule that rejects the text.
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;

namespace JetBrains.Rider.Model.UIAutomation
{
  public class BeTextBox : BeControl
  {
    public BeTextBox(IProperty<string> text, bool isReadOnly)
    {
      Text = text;
      IsReadOnly = isReadOnly;
    }

    public IProperty<string> Text { get; }
    public bool IsReadOnly { get; }
    public List<(Func<string, string> Rule, IconModel Icon)> ValidationRules { get; } = new List<(Func<string, string>, IconModel)>();

    public void Type(string text) => Text.Value = text;

    /// <summary>The error of the text now; null when every rule accepts it.</summary>
    public string ValidationError
    {
      get
      {
        foreach (var rule in ValidationRules)
        {
          var error = rule.Rule(Text.Value);
          if (error != null) return error;
        }
        return null;
      }
    }
  }
}
