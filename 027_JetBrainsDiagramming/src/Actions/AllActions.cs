/*
 * Defines the diagram viewer's actions: undo, redo, PNG export and three "show only" filters, plus
 * a context-menu submenu that groups the filters. Each Update reads the diagram descriptor from
 * the data context and returns true only when one is present and any extra check passes. Undo and
 * redo also need the undo helper's flag, and the filters need a node in the selected model items.
 * Each Execute reads the descriptor again and returns at once if it is missing. It then fires an
 * event on the yFiles wrapper, exports a picture, or asks the descriptor to change which elements
 * are visible.
 */
using System;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Util;   
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using System.Windows.Forms;

using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.Diagramming.DefaultImpl;  
using yWorks.yFiles.UI.Model;


namespace JetBrains.Diagramming.Actions
{

/// <summary>
/// Marker type tagged with the interactive UI zone; it has no members.
/// </summary>
[ZoneMarkerAttribute(typeof(IUIInteractiveZone))]
public class ZoneMarker
{
}

[ActionAttribute("UndoGraph", "Undo (Ctrl+Z)", Icon = typeof(CommonThemedIcons.Undo), Id = 2555)]
[ZoneMarkerAttribute(typeof(IUIInteractiveZone))]
public class UndoActionHandler : IExecutableAction
{
  public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    // Returns false when no diagram is in the context or when the undo helper reports nothing to
    // undo.
    return descriptor != null && descriptor.UndoHelper.CanUndo;
  }

  public void Execute(IDataContext context, DelegateExecute nextExecute)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor == null) return;

    // The undo is not performed here; this fires the wrapper's incoming undo event, and whatever
    // handles that event does the work.
    descriptor.YFilesWrapper.UndoEvent.FireIncoming();
  }
}
   
[ActionAttribute("RedoGraph", "Redo (Ctrl+Y)", Icon = typeof(CommonThemedIcons.Redo), Id = 2556)]
public class RedoActionHandler : IExecutableAction
{
  public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    return descriptor != null && descriptor.UndoHelper.CanRedo;
  }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
      if (descriptor == null) return;

      // As with undo, the redo is only requested by firing the wrapper's incoming event.
      descriptor.YFilesWrapper.RedoEvent.FireIncoming();
  }
}





[ActionAttribute("Export To PNG...", Icon = typeof(CommonThemedIcons.Export), Id = 2552)]
public class ExportToPictureAction : IExecutableAction
{
  public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
  {
    // Export is offered whenever a diagram descriptor is present, with no further conditions.
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor != null)
    {
      return true;
    }

    return false;
  }

  public void Execute(IDataContext context, DelegateExecute nextExecute)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor== null) return;

    // The dialog starts in the user's personal folder with a fixed default name and the png
    // extension, and it asks before overwriting a file.
    var saveDialog = new SaveFileDialog();
      saveDialog.OverwritePrompt = true;
      saveDialog.FileName = "Dependencies Graph";
      saveDialog.DefaultExt = "png";
      saveDialog.Filter = "Architecture Graph (*.png)|*.png";
      saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

    // Cancelling the dialog ends the action without exporting, and so does a file name that parses
    // to an empty path.
    if (saveDialog.ShowDialog() != DialogResult.OK) return;
    var path = FileSystemPath.TryParse(saveDialog.FileName);
    if (path.IsEmpty) return;

    descriptor.YFilesWrapper.ExportToPng(path);
  }
}

[ActionAttribute("ShowOnlyThisNode", "Show Only Selected Items", Id = 6736)]
public class ShowOnlyThisNodeAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor == null)
      return false;

    // The selection comes from a second data-context key. The action is enabled only if at least
    // one selected item is an INode, so a selection holding only edges or other items disables it.
    var modelItems = context.GetData(DiagramDescriptorBase.YFilesModelItems);
    if (modelItems == null)
      return false;

    if (modelItems.Any(item => item is INode))
      return true;

    return false;
  }

  public void Execute(IDataContext context, DelegateExecute nextExecute)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor == null)
      return;
    
    // The selection is first expanded to the leaf elements beneath it, and only those leaves are
    // passed to the filter.
    var leafNodes = descriptor.GetAllLeafElementsUnderSelection();
    descriptor.ShowOnlyThese(leafNodes);
  }
}

[ActionAttribute("ShowOnlyThisAndReferenced", "Show Only This And Referenced Items", Id = 7606)]
public class ShowOnlyThisAndReferencedAction : IExecutableAction
{
  public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor == null)
      return false;

    var modelItems = context.GetData(DiagramDescriptorBase.YFilesModelItems);
    if (modelItems == null)
      return false;

    // Same rule as ShowOnlyThisNodeAction.Update: a descriptor and at least one selected node are
    // required.
    if (modelItems.Any(item => item is INode))
      return true;

    return false;
  }

  public void Execute(IDataContext context, DelegateExecute nextExecute)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor == null)
      return;

   // Leaf elements under the selection form the starting set for the referenced-items filter.
   var leafNodes = descriptor.GetAllLeafElementsUnderSelection();
   descriptor.ShowOnlyThisAndReferenced(leafNodes);
   
  }
}

[ActionAttribute("ShowOnlyThisAndDependent", "Show Only This And Dependent Items", Id = 7140)]
public class ShowOnlyThisAndDependentAction : IExecutableAction
{
  public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor == null)
      return false;

    var modelItems = context.GetData(DiagramDescriptorBase.YFilesModelItems);
    if (modelItems == null)
      return false;

    // Same enabling rule as the other two filters.
    if (modelItems.Any(item => item is INode))
      return true;

    return false;
  }

  public void Execute(IDataContext context, DelegateExecute nextExecute)
  {
    var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
    if (descriptor == null)
      return;

   // Leaf elements under the selection form the starting set for the dependent-items filter.
   var leafNodes = descriptor.GetAllLeafElementsUnderSelection();
   descriptor.ShowOnlyThisAndDependent(leafNodes);
   
  }
}


public class AllActions
{
  /// <summary>
  /// Context-menu submenu. Its constructor parameters name the three filter actions it contains,
  /// and the constructor body is empty.
  /// </summary>
  [ActionGroup("BaseDiagramContextMenu", ActionGroupInsertStyles.Submenu)]
  public class BaseDiagramContextMenuActionGroup : IAction
  {
    public BaseDiagramContextMenuActionGroup(ShowOnlyThisNodeAction showOnlyTheseAction, ShowOnlyThisAndReferencedAction referenced, ShowOnlyThisAndDependentAction dependent)
    {
    }
  }
}
}
