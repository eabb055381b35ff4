/*
 * Defines the "usages" dependency filter action and the "Filter Dependencies" submenu group. The
 * group's constructor takes the five filter actions as parameters and has an empty body.
 */
using JetBrains.Application.UI.ActionsRevised;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.TreeModels;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.Controls;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Navigation.Builders;
using JetBrains.ReSharper.Feature.Services.Navigation.FindUsages;
using JetBrains.ReSharper.Feature.Services.Navigation.ProductivityGuidelines;
using JetBrains.ReSharper.Psi;
using JetBrains.Threading;
using JetBrains.UI.Icons;
using JetBrains.UI.Tree;
using JetBrains.Util;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.ReSharper.Features.Inspections.Resources;

namespace JetBrains.ReSharper.Features.Diagramming.Types.Actions
{
  [Action("ShowUsages", "Show Usages Dependencies", Icon = typeof (FeaturesInspectionsThemedIcons.Invocation),
    Id = 7983)]
  public class ShowUsagesAction : TypeDependenciesFilterBase
  {
    /// <summary>
    /// The only thing this subclass supplies. TypeDependenciesFilterBase uses it to pick the
    /// dependency kind that this menu item controls.
    /// </summary>
    protected override TypeElementDependencyType Type
    {
      get { return TypeElementDependencyType.Usages; }
    }
  }

  [ActionGroup("TypeDependenciesFilter", ActionGroupInsertStyles.Submenu, Text = "Filter Dependencies",
    Icon = typeof (CommonThemedIcons.Filter), Id = 6940)]
  public class TypeDependenciesFilterActionGroup : IAction
  {
    /// <summary>
    /// The five filter actions are declared only as constructor parameters. Adding a filter to the
    /// submenu here means adding a parameter.
    /// </summary>
    public TypeDependenciesFilterActionGroup(ShowAggregationAction showAggregationAction,
      ShowUsagesAction showUsagesAction,
      ShowInheritanceAction showInheritanceAction,
      ShowReturnTypeAction showReturnTypeAction,
      ShowCtorInjectionsAction showInjectionsAction)
    {
    }
  }
}
