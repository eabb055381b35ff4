// Stand-in for the IDE's action groups that the diagram actions are put into (context menus, the Inspect menu, the
// occurrence and hierarchy browsers' bars, the references' menus, the code entity menu): plain groups; the host builds
// the menus from them.
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;

namespace JetBrains.ReSharper.Feature.Services.Menu
{
  [ActionGroup(ActionGroupInsertStyles.Submenu)]
  public class CodeEntityFeaturesActionGroup : IAction
  {
  }

  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class ActionsOnProjectReferencesActionGroup : IAction
  {
  }

  [ActionGroup(ActionGroupInsertStyles.Submenu)]
  public class InspectMenuActionGroup : IAction
  {
  }

  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class IntoInspectContextMenu : IAction
  {
  }

  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class OccurrenceBrowserStandardActionGroup : IAction
  {
  }

  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class TypeHierarchyActionBarActionGroup : IAction
  {
  }
}

namespace JetBrains.ReSharper.Features.Inspections.ReferencesHierarchy
{
  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class ReferencesHierarchyActionGroup : IAction
  {
  }
}

namespace JetBrains.ReSharper.Features.Inspections.AnalyzeReferences
{
  /// <summary>The host's action that removes unused references.</summary>
  public class OptimizeReferencesAction : IAction
  {
  }
}
