// Stand-in for the IDE's data rules of the front end's controls (JetBrains.IDE.UI.BeControlsDataRuleProvider,
// ActionGroupHost): the root that the data rules of a control are registered under, and the host of the context
// menus. Plain: a data context made under the root reaches the solution's components.
using JetBrains.Application.Components;

namespace JetBrains.IDE.UI
{
  public class BeControlsDataRuleProvider
  {
    public BeControlsDataRuleProvider(ComponentContainer components)
    {
      Components = components;
    }

    public ComponentContainer Components { get; }
  }

  public class ActionGroupHost
  {
  }
}
