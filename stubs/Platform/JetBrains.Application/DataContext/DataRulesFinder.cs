// Stand-in for the IDE platform's data contexts (JetBrains.Application.DataContext: finding the data rules of a
// WinForms control): the rules of the control and its parents that provide rules, innermost first.
using System.Collections.Generic;
using System.Windows.Forms;

namespace JetBrains.Application.DataContext
{
  public class DataRulesFinder
  {
    public IEnumerable<IDataRule> FindDataRulesInControl(Control control)
    {
      var rules = new List<IDataRule>();
      for (var current = control; current != null; current = current.Parent)
        if (current is IDataRuleProvider provider)
          rules.AddRange(provider.GetDataRules());
      return rules;
    }
  }
}
