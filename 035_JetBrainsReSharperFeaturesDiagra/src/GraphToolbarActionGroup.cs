/*
 * Declares the action groups that lay out the diagramming toolbars, menus and context menus. Each
 * group lists its members as constructor parameters in display order, and the constructor bodies
 * stay empty. IInsertFirst and IInsertLast attach a group to the start or end of an existing
 * parent group. Most groups carry the interactive-UI zone marker. The editing context-menu group
 * is tied instead to the code-editing zone, and the bare ArchitectureToolbar carries none.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Diagramming.Actions;
using JetBrains.ReSharper.Feature.Services;
using JetBrains.ReSharper.Feature.Services.resources;
using JetBrains.ReSharper.Feature.Services.Menu;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Actions;
using JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics;
using JetBrains.ReSharper.Features.Diagramming.Assemblies;
using JetBrains.ReSharper.Features.Diagramming.Types.Actions;
using JetBrains.ReSharper.Features.Inspections.AnalyzeReferences;
namespace JetBrains.ReSharper.Features.Diagramming
{
  /// <summary>
  /// Holds the same ten actions in the same order as ArchitectureGraphToolbar below, including
  /// undo/redo, coupling, save, collapse/expand and export. Separated insertion sets the group off
  /// from neighbouring items.
  /// </summary>
  [ActionGroup("GraphToolbar", ActionGroupInsertStyles.Separated, Id = 0xc03)]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class GraphToolbarActionGroup : IAction
  {
    public GraphToolbarActionGroup(UndoActionHandler undoActionHandler, RedoActionHandler redoActionHandler, CouplingCalculationEnabledAction couplingCalculationEnabledAction, HideTransitiveClosure hideTransitiveClosure, SaveArchitectureGraphAction saveArchitectureGraphAction, ShowAdvancedAction showAdvancedAction, ShowPossiblePathsAction showPossiblePathsAction, CollapseGraphAction collapseGraphAction, ExpandGraphAction expandGraphAction, ExportToPictureAction exportToPictureAction)
    {
    }
  }
  /// <summary>
  /// Embedded style merges these three actions directly into the end of ArchitectureMenu instead of
  /// adding a submenu.
  /// </summary>
  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class IntoArchitectureMenu : IAction, IInsertLast<ArchitectureMenu>
  {
    public IntoArchitectureMenu(ShowProjectDependencyGraphAction showProjectDependencyGraphAction, OpenArchitectureGraphAction openArchitectureGraphAction, ShowTypeDependenciesGraphAction openTypeDependencies)
    {
    }
  }
  /// <summary>
  /// Adds assembly and type dependency diagrams to the end of the embedded architecture group; the
  /// type dependencies action also appears in the menu group above.
  /// </summary>
  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class IntoEmbeddedArchitectureMenu : IAction, IInsertLast<EmbeddedArchitectureActionGroup>
  {
    public IntoEmbeddedArchitectureMenu(ShowAssemblyDependenciesGraphAction showAssemblyDependenciesGraphAction, ShowTypeDependenciesGraphAction openTypeDependencies)
    {
    }
  }
  /// <summary>
  /// The node-selection actions shown under the "Selection" caption; the add dependent and add
  /// referenced actions live here.
  /// </summary>
  [ActionGroup("GraphNodesActions", ActionGroupInsertStyles.Separated, Id = 0xc04, Text = "Selection")]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class GraphNodesActionsActionGroup : IAction
  {
    public GraphNodesActionsActionGroup(ShowOnlySelectedItemsAction showOnlySelectedItemsAction, AddDependentAction addDependentAction, AddReferencedAction addReferencedAction, ShowThisAndReferencedProjectsAction showThisAndReferencedProjectsAction, ShowThisAndDependentProjectsAction showThisAndDependentProjectsAction, ShowOnlyTargetAndSourceAction showOnlyTargetAndSourceAction)
    {
    }
  }
  /// <summary>
  /// Placed first in the graph context menu. It nests the selection group above and uses two
  /// separator parameters to split off the path item and the safe-delete item.
  /// </summary>
  [ActionGroup("InsertInto.GraphContextMenu.Anchored.", ActionGroupInsertStyles.None)]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class InsertIntoGraphContextMenuAnchoredActionGroup : IAction, IInsertFirst<GraphContextMenuActionGroup>
  {
    public InsertIntoGraphContextMenuAnchoredActionGroup(GraphNodesActionsActionGroup graphNodesActionsActionGroup, ShowTypeDependenciesGraphAction showTypeDependenciesGraphAction, Separator sep, ShowPathAction showPathAction, Separator sep1, SafeDeleteReferenceFromGraphAction safeDeleteReferenceFromGraphAction, CodeEntityFeaturesActionGroup codeEntityFeaturesActionGroup)
    {
    }
  }
  /// <summary>
  /// Appended to the end of the graph context menu, but only where the code-editing zone is
  /// present, because it carries that zone marker.
  /// </summary>
  [ActionGroup("InsertInto.GraphContextMenu.Editing.Anchored.", ActionGroupInsertStyles.None)]
  [ZoneMarker(typeof(ICodeEditingZone))]
  public class InsertIntoGraphContextMenuEditingAnchoredActionGroup : IAction, IInsertLast<GraphContextMenuActionGroup>
  {
    public InsertIntoGraphContextMenuEditingAnchoredActionGroup(OptimizeReferencesAction optimizeReferencesAction)
    {
    }
  }
  /// <summary>
  /// The context menu for type dependency diagrams, with a separator between the type actions and
  /// the shared code-entity features.
  /// </summary>
  [ActionGroup("TypeDependenciesGraphContextMenu", ActionGroupInsertStyles.None)]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class TypeDependenciesGraphContextMenuActionGroup : IAction
  {
    public TypeDependenciesGraphContextMenuActionGroup(ShowOnlyThisTypeElementAction showOnlyTheseAction, AddAllReferencedTypesAction addAllReferencedTypesAction, Separator sep, CodeEntityFeaturesActionGroup codeEntityFeatures)
    {
    }
  }
  /// <summary>
  /// Toolbar for type dependency diagrams: refresh, drag-and-drop refactoring, undo/redo, export,
  /// and the filter and grouping subgroups.
  /// </summary>
  [ActionGroup("TypesDependenciesGraphToolbar", ActionGroupInsertStyles.Separated, Id = 0xfec, Text = "TypesDependenciesGraphToolbar")]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class TypesDependenciesGraphToolbar : IAction
  {
    public TypesDependenciesGraphToolbar(RefreshAction refresh, AllowDragNDropRefactoringAction dragNDrop, UndoActionHandler undo, RedoActionHandler redo, ExportToPictureAction exportToPictureAction, TypeDependenciesFilterActionGroup filter, TypeDependenciesGroupingActionGroup grouping)
    {
    }
  }
  /// <summary>
  /// Same ten actions, in the same order, as GraphToolbarActionGroup, registered under its own id.
  /// </summary>
  [ActionGroup("ArchitectureGraphToolbar", ActionGroupInsertStyles.Separated, Id = 0xfed, Text = "ArchitectureGraphToolbar")]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class ArchitectureGraphToolbar : IAction
  {
    public ArchitectureGraphToolbar(UndoActionHandler undo, RedoActionHandler redo, CouplingCalculationEnabledAction coupling, HideTransitiveClosure hideTransitiveClosure, SaveArchitectureGraphAction save, ShowAdvancedAction advanced, ShowPossiblePathsAction possiblePathsAction, CollapseGraphAction collapse, ExpandGraphAction expandGraph, ExportToPictureAction exportToPicture)
    {
    }
  }
  /// <summary>
  /// Declares no constructor and so holds no actions of its own; it has no zone marker either.
  /// </summary>
  [ActionGroup("ArchitectureToolbar", ActionGroupInsertStyles.Separated, Id = 0xfee, Text = "ArchitectureToolbar")]
  public class ArchitectureToolbar : IAction
  {
  }
}
