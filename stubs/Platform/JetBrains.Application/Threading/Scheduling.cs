// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.Tasks.Scheduling): where work started on
// the task host runs.
namespace JetBrains.Application.Threading.Tasks
{
  public enum Scheduling
  {
    /// <summary>On a pool thread.</summary>
    FreeThreaded,

    /// <summary>As main-thread work, outside any guarded section.</summary>
    MainGuard,
  }
}
