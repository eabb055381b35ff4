/*
 * Embedded toolbar group whose constructor parameters name its actions (undo, redo and PNG
 * export); the constructor body is empty.
 */
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Diagramming.DefaultImpl;

namespace JetBrains.Diagramming.Actions
{
      [ActionGroup("BaseDiagramToolbar", ActionGroupInsertStyles.Embedded, Text = "BaseDiagramToolbar", Id = 6348)]
    public class BaseDiagramToolbar : IAction
    {
      public BaseDiagramToolbar(UndoActionHandler undo, RedoActionHandler redo, ExportToPictureAction exportToPictureAction)
      {
      }
    }
}
