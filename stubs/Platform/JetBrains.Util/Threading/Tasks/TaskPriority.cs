// Stand-in for the maker's threading library (JetBrains.Util.Threading.Tasks.TaskPriority): the priority of queued
// work.
namespace JetBrains.Util.Threading.Tasks
{
  public enum TaskPriority
  {
    Low,
    Normal,
    High
  }
}
