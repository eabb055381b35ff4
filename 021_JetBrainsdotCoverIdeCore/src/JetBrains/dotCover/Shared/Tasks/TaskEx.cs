using System.Threading.Tasks;

namespace JetBrains.dotCover.Shared.Tasks
{
  public static class TaskAttachEx
  {
    /// <summary>
    /// Makes the task running now wait for this one, and fail when it fails.
    /// </summary>
    public static void AttachToParentWithExceptionPropagation(this Task task)
    {
      task.ContinueWith(t => t.GetAwaiter().GetResult(), TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.ExecuteSynchronously);
    }
  }
}
