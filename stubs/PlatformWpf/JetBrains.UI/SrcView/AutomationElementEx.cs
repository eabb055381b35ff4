// Stand-in for the IDE platform's UI Automation helpers (JetBrains.UI.SrcView.Automation.UIA): a search of the
// automation elements under an element.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;

namespace JetBrains.UI.SrcView.Automation.UIA
{
  public static class AutomationElementEx
  {
    public static AutomationSearch Search(this AutomationElement root, TreeScope scope) => new AutomationSearch(root, scope);
  }

  public class AutomationSearch
  {
    private readonly AutomationElement myRoot;
    private readonly TreeScope myScope;

    public AutomationSearch(AutomationElement root, TreeScope scope)
    {
      myRoot = root;
      myScope = scope;
    }

    public IList<AutomationElement> All() => myRoot.FindAll(myScope, Condition.TrueCondition).Cast<AutomationElement>().ToList();
  }
}
