using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;

namespace JetBrains.ReSharper.Features.Diagramming
{
  /// <summary>
  /// The Architecture menu; the diagram actions are put into it by <see cref="IntoArchitectureMenu"/>.
  /// </summary>
  [ActionGroup("ArchitectureMenu", ActionGroupInsertStyles.Submenu, Text = "Architecture")]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class ArchitectureMenu : IAction
  {
  }

  /// <summary>
  /// The architecture actions embedded where a menu takes them without a submenu; filled by
  /// <see cref="IntoEmbeddedArchitectureMenu"/>.
  /// </summary>
  [ActionGroup("EmbeddedArchitectureActionGroup", ActionGroupInsertStyles.Embedded)]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class EmbeddedArchitectureActionGroup : IAction
  {
  }

  /// <summary>
  /// The context menu of the architecture diagram and its toolbox (the id their views ask for);
  /// the anchored groups put their actions into it.
  /// </summary>
  [ActionGroup("GraphContextMenu", ActionGroupInsertStyles.Submenu)]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class GraphContextMenuActionGroup : IAction
  {
  }
}
