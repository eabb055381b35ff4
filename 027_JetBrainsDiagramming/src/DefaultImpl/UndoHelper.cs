/*
 * Keeps undo and redo stacks of graph actions and runs each Do or Undo through the shell's
 * read-lock queue under the helper's lifetime. The stacks change at once on the calling thread,
 * but the action may run later. CanUndo and CanRedo therefore report the stacks, not finished
 * work.
 */
using System.Collections.Generic;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.UI.Extensions;

namespace JetBrains.Diagramming.DefaultImpl {
  public class UndoHelper {
    private readonly Lifetime myLifetime;
    private readonly IShellLocks myLocks;
    private readonly Stack<IGraphAction> myUndoStack = new Stack<IGraphAction>();
    private readonly Stack<IGraphAction> myRedoStack = new Stack<IGraphAction>();

    public UndoHelper(Lifetime lifetime, IShellLocks locks) {
      myLifetime = lifetime;
      myLocks = locks;
    }

    public void DoActionAndPush(IGraphAction action) {
      myUndoStack.Push(action);
      // A new action drops the redo history. After undoing A and then doing B, redoing A would
      // apply it on top of B.
      myRedoStack.Clear();
      myLocks.ExecuteOrQueueReadLock(myLifetime, "UpdateYFilesGraph", () => {
        action.Do();
      });
    }

    public void Undo() {
      if (myUndoStack.Count == 0) {
        return;
      }
      // Moving the popped action onto the redo stack lets the next Redo re-apply exactly this
      // action.
      var action = myUndoStack.Pop();
      myRedoStack.Push(action);
      myLocks.ExecuteOrQueueReadLock(myLifetime, "UpdateYFilesGraph", () => {
        action.Undo();
      });
    }

    /// <summary>
    /// Like DoActionAndPush and Undo, this runs Do under the read lock, so it keeps its order in the
    /// lock queue.
    /// </summary>
    public void Redo() {
      if (myRedoStack.Count == 0) {
        return;
      }
      var graphAction = myRedoStack.Pop();
      myUndoStack.Push(graphAction);
      myLocks.ExecuteOrQueueReadLock(myLifetime, "UpdateYFilesGraph", () => {
        graphAction.Do();
      });
    }

    public void ClearStack() {
      myRedoStack.Clear();
      myUndoStack.Clear();
    }

    public bool CanUndo {
      get { return myUndoStack.Count > 0; }
    }

    public bool CanRedo {
      get { return myRedoStack.Count > 0; }
    }
  }
}
