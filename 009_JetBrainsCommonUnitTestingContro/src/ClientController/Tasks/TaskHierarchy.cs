/*
 * Holds an immutable, linked chain of tasks. Push returns a new link and never changes the old
 * one, so several children can share one parent chain. The Empty link has no task and ends every
 * walk.
 */
using System;
using JetBrains.ReSharper.TaskRunnerFramework;

namespace JetBrains.Common.UnitTesting.ClientController.Tasks
{
  /// <summary>
  /// An immutable chain from a task up to the outermost one; Empty stands above the outermost task.
  /// </summary>
  [Serializable]
  public class TaskHierarchy : ITaskHierarchy
  {
    public static readonly TaskHierarchy Empty = new TaskHierarchy(null, null);

    private readonly TaskHierarchy myParent;

    private TaskHierarchy(RemoteTask currentTask, TaskHierarchy parent)
    {
      CurrentTask = currentTask;
      myParent = parent;
    }

    public RemoteTask CurrentTask { get; }

    public TaskHierarchy Push(RemoteTask task)
    {
      return new TaskHierarchy(task, this);
    }

    /// <summary>
    /// Empty's own parent is null, so its Parent is Empty again. Stepping up past the top therefore
    /// stays at Empty.
    /// </summary>
    public TaskHierarchy Parent => myParent ?? Empty;

    public ITaskHierarchy GetParentHierarchy()
    {
      return Parent;
    }

    public RemoteTask TryGetCurrentMeaningfulTask()
    {
      // Walks the raw parent links, so the walk stops after Empty. It returns the nearest link,
      // starting with this one, whose task is meaningful, or null if none is.
      for (var hierarchy = this; hierarchy != null; hierarchy = hierarchy.myParent)
      {
        if (hierarchy.CurrentTask != null && hierarchy.CurrentTask.IsMeaningfulTask)
        {
          return hierarchy.CurrentTask;
        }
      }

      return null;
    }
  }
}
