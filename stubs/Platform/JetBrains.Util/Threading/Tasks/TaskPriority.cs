// Stand-in for the maker's utility library (JetBrains.Util.Threading.Tasks.TaskPriority): the priority of queued work.
namespace JetBrains.Util.Threading.Tasks
{
  public enum TaskPriority
  {
    Low,
    Normal,
    High,
    ExtraHigh
  }
}
