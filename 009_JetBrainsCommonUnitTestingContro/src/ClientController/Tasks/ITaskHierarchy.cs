using JetBrains.ReSharper.TaskRunnerFramework;

namespace JetBrains.Common.UnitTesting.ClientController.Tasks
{
  /// <summary>
  /// A running task with the chain of tasks that contain it.
  /// </summary>
  public interface ITaskHierarchy
  {
    /// <summary>
    /// The innermost task; null in the hierarchy above the outermost task.
    /// </summary>
    RemoteTask CurrentTask { get; }

    /// <summary>
    /// The hierarchy of the containing task; empty (never null) above the outermost task.
    /// </summary>
    ITaskHierarchy GetParentHierarchy();

    /// <summary>
    /// The innermost meaningful task of this hierarchy, the current one included, or null.
    /// </summary>
    RemoteTask TryGetCurrentMeaningfulTask();
  }
}
